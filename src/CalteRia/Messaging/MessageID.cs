#region

using NLog;

#endregion

namespace CalteRia.Messaging {
    /// <summary>
    ///     Message IDs are passed into the dispatcher, which uses them to pass the message on.
    /// </summary>
    public enum MessageID {
        LanguageChange,

        RequestNetworkSave,

        RequestPlayerSync,

        JoinGame,

        LeaveGame,

        UnlockMessage, //display a message when a player unlocks a area/forcefield-created-area

        ExitingLevel,

        Cheat,

        /// <summary>
        /// Count must stay after the last fixed message so it equals the number of fixed IDs.
        /// </summary>
        Count,

        //Grab bag items
        Custom = Count
    }
}
