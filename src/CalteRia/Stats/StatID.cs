/*
 * Stat identifiers; TimePlayed is zero, and Count and Custom both equal one.
 */
namespace CalteRia.Stats
{
    public enum StatID
    {
        TimePlayed,
        Count,
        Custom = Count,
    }
}
