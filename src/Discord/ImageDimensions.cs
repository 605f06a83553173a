/*
 * Width and height of an image as unsigned 32-bit values.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageDimensions
    {
        public uint Width;
        public uint Height;
    }
}
