/*
 * A user's premium tier: None at zero, then tiers one and two.
 */
namespace Discord
{
    public enum PremiumType
    {
        None = 0,
        Tier1 = 1,
        Tier2 = 2,
    }
}
