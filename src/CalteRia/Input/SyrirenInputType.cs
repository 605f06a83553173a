namespace CalteRia.Input
{
    /// <summary>
    /// An enum of all the types of input types Syriren can support
    /// </summary>
    public enum SyrirenInputType
    {
        /// <summary>
        /// Controllers fill the range ControllerMin..ControllerMax inclusive, six slots; adding one
        /// needs ControllerMax moved.
        /// </summary>
        ControllerMin,
        Controller0 = ControllerMin,
        Controller1 = ControllerMin,
        Controller2,
        Controller3,
        Controller4,
        Controller5,
        Controller6,

        ControllerMax = Controller6,

        Keyboard,
        Touch,
        Network,
        Debug,

        /// <summary>
        /// Max and All share a value after Debug; None and Custom follow it, outside the device
        /// range.
        /// </summary>
        Max,
        All = Max,
        None,

        Custom,
        CustomPlatformControllers
    }
}
