/*
 * A user's online status together with their current activity.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Presence
    {
        public Status Status;
        public Activity Activity;
    }
}
