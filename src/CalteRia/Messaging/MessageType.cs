/*
 * Message kinds, numbered consecutively from LanguageChange at zero to DestroyNetworkMessages at
 * thirty-four.
 */
namespace CalteRia.Messaging
{
    public enum MessageType
    {
        LanguageChange,
        RequestNetworkSave,
        RequestPlayerSync,
        JoinGame,
        JoiningNetworkGame,
        LeaveGame,
        UnlockMessage,
        ExitingLevel,
        Cheat,
        SaveLoaded,
        InitTrigger,
        Trigger,
        EditorRegainFocus,
        GameLostFocus,
        ContextLoaded,
        CutsceneStart,
        CutsceneStop,
        PlayerSpawned,
        Despawned,
        StatUpdate,
        CinematicDone,
        StartTriggeredFade,
        StopTriggeredFade,
        DebugFreezeContext,
        DebugUnfreezeContext,
        SoundPreStart,
        SoundStopped,
        SoundMarkerHit,
        PlayLevelIntroSound,
        PlaySpeechBubble,
        BossCutsceneStart,
        SoundTrigger,
        PlayerJoined,
        PlayerRemoved,
        DestroyNetworkMessages,

        /// <summary>
        /// LoadingFinished is an alias carrying ContextLoaded's value, fourteen, so the two names
        /// compare equal and cannot both appear as case labels in one switch. Code testing either
        /// name matches messages sent under the other.
        /// </summary>
        LoadingFinished = ContextLoaded,

        Count,
        Custom = Count
    }
}
