/*
 * Name, size and modification time of a stored file.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct FileStat
    {
        /// <summary>
        /// Filename is a 260-character inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string Filename;
        public ulong Size;
        public ulong LastModified;
    }
}
