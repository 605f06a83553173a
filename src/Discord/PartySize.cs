/*
 * Current and maximum member counts of a party, as signed integers.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct PartySize
    {
        public int CurrentSize;
        public int MaxSize;
    }
}
