/*
 * Mirrors the native activity record field by field; sequential layout keeps the managed field
 * order the same as the native one.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Activity
    {
        public ActivityType Type;
        public long ApplicationId;
        /// <summary>
        /// Name, State and Details each marshal as an inline 128-character buffer, so longer text
        /// is cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string State;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public ActivityParty Party;
        public ActivitySecrets Secrets;
        public bool Instance;
    }
}
