/*
 * A purchasable item: its ID, kind, display name and price.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Sku
    {
        public long Id;
        public SkuType Type;
        /// <summary>
        /// Name is a 256-character inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Name;
        public SkuPrice Price;
    }
}
