namespace CalteRia.Networking
{
    /// <summary>
    /// Each of the possible game modes players can pick in our multiplayer matchmaking system
    /// </summary>
    public enum GameMode
    {
        /// <summary>
        /// Practice is pinned to zero so it is the default mode.
        /// </summary>
        Practice = 0,
        Timed,
        CaptureTheFlag
    }
}
