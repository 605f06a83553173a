/*
 * A user's ID, name, discriminator, avatar key and bot flag, marshalled sequentially.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct User
    {
        public long Id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Username;
        /// <summary>
        /// Discriminator gets only an 8-character buffer, so anything longer is truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string Discriminator;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Avatar;
        public bool Bot;
    }
}
