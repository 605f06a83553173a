/*
 * Lets a delegate receive the billing library's purchases-updated event, handing the billing
 * result and purchase list to the callback stored at construction.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.onPoductDetailsResponse;


 

internal class PurchasesUpdatedListenerAdapter : Java.Lang.Object, 
  IPurchasesUpdatedListener {

    internal Action<BillingResult, IList<Purchase>> callback;

    public PurchasesUpdatedListenerAdapter(Action<BillingResult, IList<Purchase>> callback) {
      this.callback = callback;
    }

    public void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1)
    {
      callback.Invoke(p0, p1);
    }
}
