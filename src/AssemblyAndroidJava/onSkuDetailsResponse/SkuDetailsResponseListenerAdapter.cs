/*
 * Forwards the billing library's SKU-details response, its billing result and details list, to a
 * delegate supplied in the constructor, so C# code can handle it as a lambda.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.onSkuDetailsResponse;


 

internal class SkuDetailsResponseListenerAdapter : Java.Lang.Object, 
  ISkuDetailsResponseListener {

    internal Action<BillingResult, IList<SkuDetails>> callback;

    public SkuDetailsResponseListenerAdapter(Action<BillingResult, IList<SkuDetails>> callback) {
      this.callback = callback;
    }

    public void OnSkuDetailsResponse(BillingResult p0, IList<SkuDetails> p1)
    {
      callback.Invoke(p0, p1);
    }


  }
