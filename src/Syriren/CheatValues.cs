namespace Syriren {
    /// <summary>
    ///     Possible mouse control schemes selectable through the cheat options.
    /// </summary>
    public enum MouseControlSchemeCheatValues {
        /// <summary>
        /// Each value is a separate mouse scheme, and the cheat options pick one of them.
        /// </summary>
        RadialFreeMoonwalk,

        FreeAim,

        RadialLockedWheneverMoving,

        RadialLockedOnlyGroundMoving
    }

    /// <summary>
    ///     Possible slow motion behaviours selectable through the cheat options.
    /// </summary>
    public enum SlowmoCheatValues {
        /// <summary>
        /// Normal is the first value, so it is the default when nothing is set.
        /// </summary>
        Normal,

        Infinite,

        InfiniteRemoveShader,

        InfiniteRemoveShaderAndHUD
    }
}
