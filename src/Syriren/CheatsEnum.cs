/*
 * Defines the camera cheat modes and the indexed list of cheats; each member carries display text,
 * and each cheat also carries a category, through attributes.
 */
using Syriren.Editor;
using System.ComponentModel;

namespace Syriren
{
    /// <summary>
    /// Camera cheat modes, numbered explicitly from Off at zero to Unbounded at four.
    /// </summary>
    public enum CameraCheatValues
    {
        [Description("Off")]
        Off = 0,
        [Description("Locked")]
        Locked = 1,
        [Description("Can Scroll Horizontally")]
        HorizontalScrollOnly = 2,
        [Description("Can Scroll Vertically")]
        VerticalScrollOnly = 3,
        [Description("Unbounded")]
        Unbounded = 4
    }
    /// <summary>
    /// Enum for the index of available cheats.
    /// </summary>
    public enum Cheats
    {
        /// <summary>
        /// Members after this one take implicit consecutive values, so ShowVerboseDebugInfo is 1
        /// and LogDump is 15; inserting a member in between renumbers everything after it.
        /// </summary>
        [Description("Show Debug Info")]
        [CategoryType("Debug")]
        ShowDebugInfo = 0,
        [Description("Show Verbose Debug Info")]
        [CategoryType("Debug")]
        ShowVerboseDebugInfo,
        [Description("Show Process Time of System")]
        [CategoryType("Debug")]
        ShowProcessTime,
        [Description("Invincibility & No Clip")]
        [CategoryType("Player")]
        Invincibility,
        [Description("Mute Music")]
        [CategoryType("Audio")]
        MuteMusic,
        [Description("Enable Advanced Group Debug")]
        [CategoryType("Debug")]
        GroupDebug,
        [Description("Disable Network Channels")]
        [CategoryType("Debug")]
        DisableNetworkChannels,
        [Description("Camera Mode")]
        [CategoryType("Player")]
        Camera,
        [Description("Hide UI")]
        [CategoryType("Player")]
        HideUI,
        [Description("Game Speed")]
        [CategoryType("Player")]
        GameSpeed,
        [Description("Freeze Frame")]
        [CategoryType("Player")]
        FreezeMultiplier,
        [Description("Set Difficulty")]
        [CategoryType("Player")]
        SetDifficulty,
        [Description("Language")]
        [CategoryType("Player")]
        Language,
        [Description("Use Controller")]
        [CategoryType("Player")]
        ForceController,
        [Description("Reset Achievements")]
        [CategoryType("Debug")]
        ResetAchievements,
        [Description("Log Dump")]
        [CategoryType("Debug")]
        LogDump,
        /// <summary>
        /// Count follows the last cheat, so its value equals the number of cheats before it, 16
        /// here.
        /// </summary>
        [HideInEditor]
        Count,
        /// <summary>
        /// Custom shares Count's value of 16, so the two compare equal; new cheats go above Count
        /// so that Count keeps matching the number of cheats.
        /// </summary>
        Custom = Count
    }
}
