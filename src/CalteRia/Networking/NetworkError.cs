using System;

namespace CalteRia.Networking
{
    /// <summary>
    /// Enum for different error results of joining a game
    /// </summary>
    public enum NetworkError
    {
        /// <summary>
        /// None is zero, so a default result means no error.
        /// </summary>
        None,
        /// <summary>
        /// Lobby lookup and state failures, followed by the two offline cases.
        /// </summary>
        LobbyNotFound,
        FailedToCreateLobby,
        LobbyFull,
        LobbyLocked,
        Offline,
        SteamOffline
    }
}
