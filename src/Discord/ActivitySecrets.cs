/*
 * Three strings attached to an activity for matching, joining and spectating, passed inline.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ActivitySecrets
    {
        /// <summary>
        /// Each marshals as a 128-character buffer and is truncated if longer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Match;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Join;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Spectate;
    }
}
