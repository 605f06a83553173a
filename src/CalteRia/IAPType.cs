/*
 * Three kinds of in-app purchase item: entitlement, consumable and subscription.
 */
using CalteRia.System;

namespace CalteRia
{
    public enum IAPType
    {
        Entitlement,
        Consumable,
        Subscription
    }
}
