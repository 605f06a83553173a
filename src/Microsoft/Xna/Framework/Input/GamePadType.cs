namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Defines the kind of device a gamepad reports itself as.
    /// </summary>
    public enum GamePadType
    {
        /// <summary>
        /// Values are fixed numbers, so they can be cast from integers reported elsewhere.
        /// </summary>
        Unknown         = 0,
        ArcadeStick     = 1,
        DancePad        = 2,
        FlightStick     = 3,
        Guitar          = 4,
        Wheel           = 5,
        AlternateGuitar = 6,
        BigButtonPad    = 7,
        DrumKit         = 8,
        GamePad         = 9
    }
}
