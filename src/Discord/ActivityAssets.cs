/*
 * Image keys and hover texts shown with an activity, laid out sequentially for the native side.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ActivityAssets
    {
        /// <summary>
        /// Each string marshals as a fixed inline 128-character buffer, so longer text is
        /// truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string LargeImage;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string LargeText;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string SmallImage;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string SmallText;
    }
}
