/*
 * Kinds of SKU, numbered one to four with no zero member.
 */
namespace Discord
{
    public enum SkuType
    {
        Application = 1,
        DLC = 2,
        Consumable = 3,
        Bundle = 4,
    }
}
