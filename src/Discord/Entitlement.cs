/*
 * An owned item: its ID, how it was acquired, and its SKU.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Entitlement
    {
        public long Id;
        public EntitlementType Type;
        public long SkuId;
    }
}
