/*
 * Start and end times of an activity as 64-bit integers.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct ActivityTimestamps
    {
        public long Start;
        public long End;
    }
}
