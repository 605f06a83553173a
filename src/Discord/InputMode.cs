/*
 * A voice input mode together with its shortcut.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct InputMode
    {
        public InputModeType Type;
        /// <summary>
        /// The shortcut is a 256-character inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Shortcut;
    }
}
