namespace CalteRia.Networking
{
    /// <summary>
    /// enumeration representing each possible type of packet that can be exchanged between in game networked objects over steam (game messages)
    /// </summary>
    public enum PacketType
    {
        /// <summary>
        /// Sent as the packet's type tag, so order must stay the same on every peer; add engine
        /// packets just before Count so game packets from Custom shift together.
        /// </summary>
        KeepAlive,
        Ping,
        PlayerReady,
        PrepareJoinGame,
        RequestSyncGame,
        SyncGame,
        GameObject,
        ObjectSpawned,
        Message,
        Savegame,
        PlayerInfo,
        SynchPlayerManager,
        KickPlayer,
        VoiceChat,
        ContextMessage,
        RequestGuestJoin,
        RefreshGameInfo,
        SwitchToStage,
        FailSafeSpawnerDisabled,
        GameObjectAuthorityHandoff,

        /// <summary>
        /// Count and Custom share a value so game packet types continue from it.
        /// </summary>
        Count,
        Custom = Count,

        Connection = KeepAlive,
        PingTest = Ping,
        PooledGameObject = ObjectSpawned,
        IllegalContextKick = KickPlayer,
        RequestGuestJoinLobby = RequestGuestJoin,
    }
}
