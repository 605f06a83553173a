namespace CalteRia.Menu
{
    /// <summary>
    /// enumeration containing all the available debug cheats that can be toggled while playing the game
    /// </summary>
    public enum Cheats
    {
        /// <summary>
        /// Order is used as an index; Count gives the number of engine cheats and Custom starts
        /// game-specific ones, so add engine cheats before Count.
        /// </summary>
        ShowDebugInfo,
        ShowProcessTime,
        Invincibility,
        MuteMusic,
        GroupDebug,
        DisableNetworkChannels,
        ShowNetworkPings,
        Camera,
        HideUI,
        GameSpeed,
        GamePause,
        GameResetSpeed,
        FreezeMultiplier,
        SetDifficulty,
        Language,
        ForceController,
        DisableVibration,
        ForceCurrentPlatform,
        ResetAchievements,
        LogDump,
        DevControllerInput,
        Count,
        Custom = Count,
    }
}
