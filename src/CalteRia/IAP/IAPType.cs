/*
 * In-app purchase kinds: permanent entitlements, consumables and subscriptions.
 */
namespace CalteRia.IAP
{
    public enum IAPType
    {
        Entitlement,
        Consumable,
        Subscription
    }
}
