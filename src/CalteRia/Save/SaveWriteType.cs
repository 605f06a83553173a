namespace CalteRia.Save
{
    /**
     * Enumeration of Save write type
     */
    public enum SaveWriteType
    {
        /// <summary>
        /// Binary is zero, so it is the default format.
        /// </summary>
        Binary,
        Json
    }
}
