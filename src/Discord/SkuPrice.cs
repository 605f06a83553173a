/*
 * An unsigned amount together with its currency code.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct SkuPrice
    {
        public uint Amount;
        /// <summary>
        /// Currency is a 16-character inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Currency;
    }
}
