namespace CalteRia.Input
{
    /// <summary>
    /// Used for FXInputGestureButton lookup
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Whether an action reads as a pressed state or a continuous value.
        /// </summary>
        Digital,
        Analog
    }
}
