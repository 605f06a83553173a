/*
 * Logs the billing library's product-details response and, only when the response code is Ok,
 * stores each returned ProductDetails in a shared static dictionary keyed by product id, replacing
 * any earlier entry for the same id.
 */
using System;
using System.Collections.Generic;
using Android.BillingClient.Api;

namespace ASE.Android.ProductDetailsResponseListener;

internal  class ProductDetailsResponseListener : Java.Lang.Object,IProductDetailsResponseListener
{
    public static Dictionary<string, ProductDetails> AllProductsDetails = new Dictionary<string, ProductDetails>();

    public void OnProductDetailsResponse(BillingResult billingResult, QueryProductDetailsResult productDetailsResult)
    {
        Console.WriteLine("Product Billing Result: " + billingResult);
        if (billingResult.ResponseCode == BillingResponseCode.Ok)
        {
            foreach (var purchase in productDetailsResult.ProductDetailsList)
            {
                AllProductsDetails[purchase.ProductId] = purchase;
                Console.WriteLine("Got Product Details: " + purchase);
            }   
        }
    }
}
