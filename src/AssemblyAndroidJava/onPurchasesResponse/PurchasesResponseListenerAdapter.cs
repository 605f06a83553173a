/*
 * Bridges the billing library's query-purchases response to a delegate, forwarding the billing
 * result and purchase list unchanged to the callback supplied at construction.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.onPurchasesResponse;


internal class PurchasesResponseListenerAdapter : Java.Lang.Object,
    IPurchasesResponseListener
{

    internal Action<BillingResult, IList<Purchase>> callback;

    public PurchasesResponseListenerAdapter(Action<BillingResult, IList<Purchase>> callback)
    {
        this.callback = callback;
    }

    public void OnQueryPurchasesResponse(BillingResult p0, IList<Purchase> p1)
    {
        callback.Invoke(p0, p1);
    }
}
