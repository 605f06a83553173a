/*
 * Stat identifiers, numeric stat value types, and time display parts.
 */
namespace CalteRia
{
    public enum StatID
    {
        TimePlayed,
        Count,
        /// <summary>
        /// Custom equals Count (1), so custom stat IDs number on from TimePlayed.
        /// </summary>
        Custom = Count
    }

    public enum StatType
    {
        Int,
        Float
    }

    public enum TimeFormat
    {
        Hours = 1 << 0,
        Minutes = 1 << 1,
        Seconds = 1 << 2,
        Default = Hours | Minutes | Seconds
    }
}
