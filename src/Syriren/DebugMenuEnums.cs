/*
 * Option values for debug menu settings: which debug overlay to show, how much of the UI to hide,
 * a freeze multiplier and a game speed. In each enum the first value is 0 and means off or normal.
 */
using CalteRia.System.Input;

namespace Syriren
{
    public enum DebugInfoValues
    {
        Off = 0,
        FPS,
        CollisionRigidBodies,
        CollisionHitBoxes,
        PlayfieldAndGameObjects,
        Pathfinding,
        ScreenVisibility,
        Camera,
        SaveGame,
        Network,
        Multiplayer,
        Stats
    }

    public enum HideUICheatValues
    {
        Off = 0,
        HideCheatUI,
        HideCheatUIAndHUD,
        /// <summary>
        /// Each value hides everything the one before it hides, plus one more layer.
        /// </summary>
        HideCheatUIAndHUDAndPlayer
    }

    public enum FreezeMultiplierCheatValues
    {
        Normal = 0,
        Double,
        Triple,
        FiveTimes,
        TenTimes
    }

    public enum GameSpeedCheatValues
    {
        Normal = 0,
        Double,
        Half,
        Slow,
        SuperSlow,
        UltraSlow,
        Stop
    }
}
