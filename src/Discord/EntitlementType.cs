/*
 * Ways an entitlement can be obtained, numbered one to seven with no zero member.
 */
namespace Discord
{
    public enum EntitlementType
    {
        Purchase = 1,
        PremiumSubscription = 2,
        DeveloperGift = 3,
        TestModePurchase = 4,
        FreePurchase = 5,
        UserGift = 6,
        PremiumPurchase = 7,
    }
}
