namespace CalteRia.Menu
{
	/// <summary>
	/// enumerators used to control the camera cheat.
	/// </summary>
    public enum CameraCheatValues
    {
        /// <summary>
        /// Off is zero, so an unset value means the camera cheat is disabled.
        /// </summary>
        Off,
        Locked,
        HorizontalScrollOnly,
        VerticalScrollOnly,
        Unbounded
    }
}
