/*
 * A lobby's ID, visibility, owner, join string, capacity and lock state, laid out for interop.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Lobby
    {
        public long Id;
        public LobbyType Type;
        public long OwnerId;
        /// <summary>
        /// Inline 128-character buffer; longer values are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Secret;
        public uint Capacity;
        public bool Locked;
    }
}
