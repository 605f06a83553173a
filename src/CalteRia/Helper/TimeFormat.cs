namespace CalteRia.Helper
{
    /// <summary>
    /// Enumerators representing how time should be formatted in Helpers.GetSyrirenTimeString
    /// </summary>
    public enum TimeFormat : int
    {
        /// <summary>
        /// Bit flags, so parts combine: Default 0x7 is Hours | Minutes | Seconds.
        /// </summary>
        Hours = 0x1,
        Minutes = 0x2,
        Seconds = 0x4,
        Default = 0x7,
    }
}
