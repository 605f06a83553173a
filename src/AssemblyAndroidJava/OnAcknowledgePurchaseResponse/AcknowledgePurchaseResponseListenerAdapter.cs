/*
 * Wraps a .NET delegate as a Java acknowledge-purchase listener, so the billing library's response
 * is passed unchanged to the callback given at construction.
 */
using System;
using Android.BillingClient.Api;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.OnAcknowledgePurchaseResponse;


internal class AcknowledgePurchaseResponseListenerAdapter : Java.Lang.Object,
    IAcknowledgePurchaseResponseListener
{
    internal Action<BillingResult> callback;

    public AcknowledgePurchaseResponseListenerAdapter(Action<BillingResult> callback)
    {
        this.callback = callback;
    }

    public void OnAcknowledgePurchaseResponse(BillingResult p0)
    {
        callback.Invoke(p0);
    }
}
