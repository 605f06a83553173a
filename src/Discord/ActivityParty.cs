/*
 * Party identity and size, embedded by value in the activity record.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ActivityParty
    {
        /// <summary>
        /// Fixed inline 128-character buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Id;

        public PartySize Size;
    }
}
