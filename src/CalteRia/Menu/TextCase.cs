namespace CalteRia.Menu
{
	/// <summary>
	/// aka TextTransform
	/// </summary>
    public enum TextCase
    {
        /// <summary>
        /// Normal is zero, so text keeps its case by default.
        /// </summary>
        Normal,
        Lowercase,
        Uppercase
    }
}
