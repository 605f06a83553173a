using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Messaging;
using CalteRia.Player;
using CalteRia.Types;
using NLog;

namespace CalteRia.Networking
{
    public abstract class NetworkManagerBase : IDisposable
    {
        public static string BUCKETID_ATTRIBUTE { get; protected set; } = "BucketId";
        public const int LOBBYCODE_LENGTH = 5;
        public const string NORMALCROSSPLAYCATEGORYENABLED_BUCKETID = "NCE:";
        public const string NORMALCROSSPLAYCATEGORYDISABLED_BUCKETID = "NCD:";
        public const string SERVER_TRIBUTE_ONLY = "TRIBUTE_ONLY";
        public const string SERVER_VERSION = "SERVER_VERSION";
        public const NetworkGameType DEFAULT_GAMETYPE = NetworkGameType.Public;
        public const ulong INVALID_MEMBER_ID = 0UL;
        public const float DELAY_KICK_PLAYER = 8f;

        public const byte INVALID_CHANNEL = byte.MaxValue;

        public byte Channel { get; private set; } = INVALID_CHANNEL;

        public static bool CrossPlayEnabled { get; set; } = true;

        protected static NetworkManager _singleton = null;

        protected PacketManager _packetManager;

        public NetworkManagerBase()
        {
        }

        public static NetworkManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new NetworkManager();
                    _singleton.Init();
                }
                return _singleton;
            }
        }

        protected virtual void Init()
        {
            // Runs once. Without online multiplayer the packet manager stays null, so PacketMan
            // can be null.
            if (!_bInitialized)
            {
                if (EngineSettings.Singleton.HasOnlineMultiplayer)
                {
                    _packetManager = new PacketManager();
                    _packetManager.Init();
                }
                _bInitialized = true;
            }
        }

        public abstract NetworkUserInfo CreateNetworkUserInfo(bool local);

        public NetworkError LastNetworkError { get; set; }

        /// <summary>
        /// If this is true, it will skip the server validating whether the client and host
        /// are running the same version of the game.
        /// </summary>
        public virtual bool SkipVersionCheck { get { return false; } }

        /// <summary>
        /// True if this build supports any multiplayer
        /// </summary>
        public virtual bool IsSupported { get { return true; } }

        /// <summary>
        /// verifies if the current player is logged into the multiplayer service
        /// </summary>
        public virtual bool IsLoggedIn { get { return false; } }
        public virtual bool IsLoggingIn { get { return false; } }

        /// <summary>
        /// if >0, this will be how long between updates to lobby data what must be pulled
        /// from the network manager (as opposed to set by game code)
        /// </summary>
        public virtual float LobbyUpdateFrequency { get { return 0.0f; } }
        float _lobbyUpdateTimer = 0;

        protected string _currentLobbyId = "";
        protected StringBuilder _sBytesSent = new StringBuilder(64);
        protected StringBuilder _sBytesReceived = new StringBuilder(64);
        static protected int _maxLocalPlayers = 4;
        static protected string s_entryOnConnect = "";
        protected string _inviteToJoin = "";
        protected string _lobbyToFind = "";
        protected NetworkGameType _gameType = NetworkGameType.Public;

        protected Dictionary<string, VariableData> AdditionalLobbyInfo { get; set; } = new Dictionary<string, VariableData>();
        protected Dictionary<string, VariableData> MemberInfo { get; set; } = new Dictionary<string, VariableData>();

        protected List<NetworkFindRules> _findrules = new List<NetworkFindRules>();

        public List<LobbyInfo> Lobbies { get; private set; } = new List<LobbyInfo>();

        public bool HostJustChanged { get; protected set; }

        public bool LobbyLocked { get; protected set; } = false;

        protected object _memberLock = new object();//used to lock members and packets across threads
        protected List<NetworkUserInfo> _members = new List<NetworkUserInfo>();

        public List<NetworkChannelInfo> NetworkChannels { get; set; }


        public bool IsFull
        {
            get
            {
                return GetMemberCount() >= _maxPlayers;
            }
        }

        public NetworkUserInfo Host { get; set; }

        public string LobbyCode
        {
            get
            {
                // Only ids of exactly LOBBYCODE_LENGTH characters are shown as codes. Any other
                // lobby id gives "".
                if (string.IsNullOrEmpty(_currentLobbyId) || _currentLobbyId.Length != LOBBYCODE_LENGTH)
                    return "";
                return _currentLobbyId;
            }
        }


        public bool EveryoneReadyToPlay
        {
            get
            {
                // Offline play counts as ready. Online, every player needs NetInfo, the Ready flag
                // and the host's channel.
                if (!IsConnected)
                    return true;

                PlayerInfo hostPlayer = PlayerManager.Singleton.NetworkedHostPlayer;
                if (hostPlayer == null || hostPlayer.NetInfo == null) return false;

                int hostContext = hostPlayer.NetInfo.Channel;

                if (hostContext == INVALID_CHANNEL) return false;

                for (int i = 0; i < PlayerManager.Singleton.GetPlayerCount(); ++i)
                {
                    PlayerInfo otherPlayer = PlayerManager.Singleton.GetPlayer(i);

                    if (otherPlayer != null)
                    {
                        if (otherPlayer.NetInfo == null || otherPlayer.Ready == false)
                            return false;

                        if (hostContext != otherPlayer.NetInfo.Channel)
                        {
                            // Players still on INVALID_CHANNEL block readiness without being
                            // logged.
                            if(otherPlayer.NetInfo.Channel != INVALID_CHANNEL)
                                _log.Debug($"{otherPlayer.NetInfo.DisplayName} in wrong context. {otherPlayer.ReadyContext}");
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public PacketManager PacketMan { get { return _packetManager; } }

        public virtual bool AutoJoinGames { get; protected set; }
        public virtual bool Ready { get { return true; } }

        public List<NetworkInviteInfo> Invites { get { return _invites; } }

        /// <summary>
        /// The host never waits for a sync, so this is always true for it.
        /// </summary>
        public bool ReceivedGameSync { get { return IsHost || _receivedGameSync; } set { _receivedGameSync = value; } }
        private bool _receivedGameSync = false;

        private bool _delayedDisconnect;

        private NetworkUserInfo _currentSender = null;
        public NetworkUserInfo CurrentSender
        {
            get { return _currentSender;  }
            // Marks the sender as just heard from, which resets the time Tick adds up for it.
            protected set {  _currentSender = value;
                if (_currentSender != null)
                    _currentSender.LastPlayerUpdate = 0;
            }
        }

        protected bool _bInitialized = false;

        protected LobbyInfo _lobbyToJoin = null;

        protected uint _maxPlayers;

        /// <summary>
        /// rate limits updates to lobby additional info. This helps prevent runaway updates to a lobby
        /// </summary>
        RateLimiter _lobbyExtraInfoUpdateRateLimiter = new RateLimiter(80, 60);


        private SortedList<int, Queue<Packet>> _packetsPool = new SortedList<int, Queue<Packet>>();
        private object allocationLock = new object();



        public static string EntryOnConnect
        {
            set { s_entryOnConnect = value; }
        }


        public virtual ulong AccountID { get { return 0; } }

        protected int _frameCount = 0;

        private Queue<KeyValuePair<NetworkUserInfo, InputHandlePair>> _approvedGuestRequestsReadyToSend = new Queue<KeyValuePair<NetworkUserInfo, InputHandlePair>>();

        /// <summary>
        /// contains a list of all players that have requested to be synched
        /// </summary>
        List<PlayerInfo> _syncGameRequests = new List<PlayerInfo>();

        List<NetworkUserInfo> _friends = new List<NetworkUserInfo>();
        public List<NetworkUserInfo> Friends { get { return _friends; } }

        virtual public bool SupportsFriendsLists { get { return false; } }

        /// <summary>
        /// Set this to true and only set it back to false after every friend in
        /// the method GetFriends in the derived classes has been processed. If
        /// a class does not implement this or is using cached results, leave it
        /// false so that the UI manager knows it should prompt a pop up.
        /// </summary>
        virtual public bool RefreshingFriendList { get { return false; } }

        virtual public bool RefreshingFriendsLobbies { get { return _friendLobbiesToFetchLobbies.Count > 0 || !string.IsNullOrEmpty(_fetchingFriendLobbyID); } }

        virtual public bool FriendsListUpToDate { get { return true; } }
        /// <summary>
        /// Lobby results for friend lobbies. This is a cache struct this makes it so
        /// that you can always access a lobby even if you are not using the ID to look
        /// it up on the API. It's needed for PS4 because fetching friend lobby infos
        /// is slow, must be done by a function call of the PresenceManager, and does
        /// not return automatically
        /// </summary>
        protected object _friendLobbyLock = new object();
        protected Dictionary<string, LobbyInfo> _friendLobbies = new Dictionary<string, LobbyInfo>();
        /// <summary>
        /// A queue of lobbies to hit the API to fetch. This makes sure that fetching
        /// friend lobby infos does not conflict with AutoJoin
        /// </summary>
        Queue<string> _friendLobbiesToFetchLobbies = new Queue<string>();

        /// <summary>
        /// This is used like a bool, but since some platforms support more
        /// than one checking lobby at a time we will assume NULL or empty
        /// string is false, and any non-empty string is true
        /// 
        /// Steam uses this value as if it was a normal enum of type 
        /// EResult, but most platforms don't so it must be a string.
        /// Child classes are free to use the numerical value as
        /// needed as .Net can convert back and forth fairly easily.
        /// </summary>
        protected string _fetchingFriendLobbyID = "";

        public static int MaxLocalGamers { get { return _maxLocalPlayers; } set { if (value > 2) _maxLocalPlayers = 4; else _maxLocalPlayers = value; } }

        protected static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();


        public NetworkSessionState CurrentState { get; protected set; }
        protected NetworkSessionState DesiredState { get; set; }


        /// <summary>
        /// Does this build of the game need to actively wait for network events
        /// to come in? If so, it should run DoWorkAndListen for as long as there
        /// are opportunities to be doing work. If not, it should just send, and
        /// not listen
        /// </summary>
        virtual public bool ShouldUpdateNetwork { get { return false; } }

        public virtual bool IsHost { get { return true; } }
        public bool HasRemotePlayers
        {
            get
            {
                foreach (PlayerInfo player in PlayerManager.Singleton.Players)
                {
                    if (player.IsNetworkPlayer)
                        return true;
                }
                return false;
            }
        }


        public virtual bool IsConnected { get { return CurrentState == NetworkSessionState.Playing; } }

        public NetworkGameType GameType { get { return _gameType; } }

        public virtual bool AllowPlayersToJoin { get { return true; } set { } }
        public virtual bool FailedLastLogging { get { return false; } }
        public virtual string LastLogInResultString { get { return ""; } }
        public bool ShouldRequestSyncGame { get; set; }

        public virtual bool CanSearchFriendLobby { get { return !RefreshingFriendsLobbies; } }

        protected string _currentLobbyIdAttempt = "";

        //number of lobby ids attempted by the HostGame function
        protected int _createLobbyIdAttempts = 0;

        public virtual bool FindingGames { get { return _fetchingFriendLobbyID != "" || _lobbyToFind != ""; } }
        private List<NetworkInviteInfo> _invites = new List<NetworkInviteInfo>();

        public void DelayContextValidation()
        {
            _delayContextValidation = 5f;
        }

        /// <summary>
        /// Asking this will only return a valid answer when the engine
        /// is aware that it is trying to or is connecting to a multiplayer
        /// game as a connecting player, or host (aka: not a player in a search
        /// function)
        /// </summary>
        /// <returns>true iff this platform and engine instance will allow a individual player
        /// to connect to a multiplayer lobby at this time</returns>
        public virtual bool CanConnect(int i_playerId) { return true; }

        public virtual void SetChannel(byte channel)
        {
            Channel = channel;
        }

        private bool _lobbyExtraInfoDirty = false;
        private bool _memberInfoDirty = false;

        /// <summary>
        /// This function returns the most recent fetched channel version of
        /// the lobby. It returns null if you have not yet fetched that lobby 
        /// or if the lobbyid is invalid. This is for use with friend's lobby 
        /// info.
        /// </summary>
        /// <param name="lobbyid"></param>
        /// <returns></returns>
        public LobbyInfo GetFriendLobby(string lobbyid)
        {
            if (string.IsNullOrEmpty(lobbyid))
                return null;
            LobbyInfo ret = null;
            lock (_friendLobbyLock)
            {
                if (_friendLobbies.ContainsKey(lobbyid))
                    ret = _friendLobbies[lobbyid];
            }
            return ret;
        }

        /// <summary>
        /// A null lobby never replaces a cached one. For an id not yet cached, even null is stored,
        /// as a placeholder.
        /// </summary>
        protected void SetFriendLobby(string lobbyid, LobbyInfo lobby)
        {
            lock (_friendLobbyLock)
            {
                if (_friendLobbies.ContainsKey(lobbyid))
                {
                    if (lobby != null)
                        _friendLobbies[lobbyid] = lobby;
                }
                else
                {
                    _friendLobbies.Add(lobbyid, lobby);
                }
            }
        }


        public virtual CantConnectError ConnectError(int i_playerId) { return CantConnectError.Count; }

        protected void AddInvite(NetworkUserInfo user, string inviteId)
        {
            //first, see if there is an existing invite from the same user. If so, remove it
            for (int i = _invites.Count - 1; i >= 0; i--)
            {
                if (_invites[i].User.GetUniqueID() == user.GetUniqueID())
                    _invites.RemoveAt(i);
            }
            _invites.Add(new NetworkInviteInfo(user, inviteId, ""));
        }

        protected void InternalJoinInvite(string id)
        {
            // DesiredState and _inviteToJoin are set first because both the disconnect path and
            // TransitionToDesiredState read them. Disconnect(true) keeps JoiningInvite as the
            // desired state.
            DesiredState = NetworkSessionState.JoiningInvite;

            _inviteToJoin = id;
            if (IsConnected)
                Disconnect(true);
            else
                TransitionToDesiredState();

            //now, remove this invite
            for (int i = _invites.Count - 1; i >= 0; i--)
            {
                if (_invites[i].InviteID == id)
                    _invites.RemoveAt(i);
            }
        }

        public void JoinInvite(NetworkInviteInfo invite)
        {
            _invites.Remove(invite);
            // An invite with no invite id is joined by searching for its lobby id instead.
            if (string.IsNullOrEmpty(invite.InviteID))
            {
                FindSpecificLobbyToJoinAndJoin(invite.LobbyID);
            }
            else
            {
                InternalJoinInvite(invite.InviteID);
            }
        }

        protected virtual void JoinLobbyInvite(string invite)
        {
            _inviteToJoin = "";
            LastNetworkError = NetworkError.None;
        }

        public void RemoveInvite(NetworkInviteInfo invite)
        {
            _invites.Remove(invite);
        }

        private void RemoveExpiredInvites()
        {
            for (int i = _invites.Count - 1; i >= 0; i--)
            {
                if (_invites[i].Expired)
                    _invites.RemoveAt(i);
            }
        }

        public virtual void HostGame(NetworkGameType gameType, uint maxPlayers)
        {
            LastNetworkError = NetworkError.None;
            _gameType = gameType;
            _maxPlayers = maxPlayers;
            AutoJoinGames = false;
            DesiredState = NetworkSessionState.CreatingGame;
            // Resetting the attempt count makes GetLobbyID start from a fresh random code.
            _createLobbyIdAttempts = 0;
        }

        public virtual void ChangeLobbyMaxPlayers(uint maxPlayers)
        {
            _maxPlayers = maxPlayers;
        }

        public virtual void ChangeLobbyLocked(bool isLocked)
        {
            LobbyLocked = isLocked;
        }

        public char PlatformLobbyCodeRangeStart()
        {
            return 'A';
        }

        /// <summary>
        /// Returns null once 20 attempts are used or codes are off. The counter is reset only by
        /// HostGame and is not advanced here, so callers must increment _createLobbyIdAttempts
        /// after each rejected code.
        /// </summary>
        protected string GetLobbyID()
        {
            if (LobbyCodesEnabled == false || _createLobbyIdAttempts >= 20)
            {
                return null;
            }

            //if is the first request for a room Code OR its is trying alll the posible combinations
            if (_createLobbyIdAttempts == 0 || _currentLobbyIdAttempt.Length < LOBBYCODE_LENGTH)
            {
                _currentLobbyIdAttempt = "";
                for (int i = 0; i < LOBBYCODE_LENGTH; i++)
                {
                    _currentLobbyIdAttempt += Convert.ToChar('A' + (CalteRia.Helper.SyrirenMath.GetRandom(0, 25))).ToString();
                }
            }
            else
            {
                // Later attempts step only the last letter and wrap Z to A. Example: "QKMZR" gives
                // "QKMZS", and "QKMZZ" gives "QKMZA". The first four letters stay fixed, so at
                // most 26 codes share a prefix.
                int charCode = _currentLobbyIdAttempt[LOBBYCODE_LENGTH - 1];
                if (charCode == 'Z')
                {
                    charCode = 'A';
                }
                else
                {
                    charCode++;
                }

                _currentLobbyIdAttempt = _currentLobbyIdAttempt.Substring(0, LOBBYCODE_LENGTH - 1);
                _currentLobbyIdAttempt += Convert.ToChar(charCode).ToString();
            }

            return _currentLobbyIdAttempt;
        }

        public bool ValidateLobbyCode(string lobbyCode)
        {
            if (string.IsNullOrEmpty(lobbyCode)) return false;

            return true;
        }
        public static bool LobbyCodesEnabled { set { _lobbyCodesEnabled = value; } get { return _lobbyCodesEnabled; } }

        private static bool _lobbyCodesEnabled = true;

        //this is set by the engine with a connect string
        private static string _connectToLobby = "";
        public static string ConnectToLobby { set { _connectToLobby = value; } get { return _connectToLobby; } }

        public virtual void FetchFriends()
        {
            //this is something that must be implimented by any class that does support it
        }

        public virtual bool ShouldUdpateFriendLobby(NetworkUserInfo friend)
        {
            return true;
        }

        /// <summary>
        /// This is called to make sure we do not flood the API. optionally,
        /// it can be overriden to allow for multiple lookups at once
        /// </summary>
        /// <param name="lobbyid"></param>
        public virtual void FetchFriendLobby(string lobbyid)
        {
            // Spends one search-limiter use and marks a fetch in progress. Overrides must clear
            // _fetchingFriendLobbyID when the result arrives, or Tick starts no further fetches
            // and RefreshingFriendsLobbies stays true.
            _lobbySearchRateLimiter.Increment();
            _fetchingFriendLobbyID = lobbyid;
        }

        public void EnqueueFetchFriendLobby(string lobbyid, bool forceRefresh = false)
        {
            // A lobby already waiting in the queue is never queued twice.
            if (!_friendLobbiesToFetchLobbies.Contains(lobbyid))
            {
                lock (_friendLobbyLock)
                {
                    // A null entry is placed in the cache as soon as a lobby is queued, so
                    // GetFriendLobby returns null both for unknown lobbies and for ones still
                    // being fetched. Already-cached lobbies are only queued again when
                    // forceRefresh is set.
                    bool wasNull = forceRefresh;
                    if (!_friendLobbies.ContainsKey(lobbyid))
                    {
                        _friendLobbies.Add(lobbyid, null);
                        wasNull = true;
                    }
                    //force an update if the cache is not fresh
                    if (wasNull)
                    {
                        _friendLobbiesToFetchLobbies.Enqueue(lobbyid);
                    }
                }
            }
        }

        RateLimiter _lobbySearchRateLimiter = new RateLimiter(28, 60);
        RateLimiter _friendLobbyRefreshRateLimiter = new RateLimiter(2, 60);

        public void RefreshFriendsLobbies(float deltaTime)
        {
            // The refresh limiter is ticked before the early return so its time still passes while
            // a fetch is running.
            _friendLobbyRefreshRateLimiter.Tick(deltaTime);
            if (RefreshingFriendsLobbies || FindingGames)
            {
                return;
            }
            // Cached lobbies that no friend is currently in are dropped.
            lock (_friendLobbyLock)
            {
                //remove old lobbies
                Queue<string> friendLobbiesToDequeue = new Queue<string>();
                foreach (string cachedLobbyID in _friendLobbies.Keys)
                {
                    bool found = false;
                    foreach (NetworkUserInfo friend in _friends)
                    {
                        if (friend.LobbyID == cachedLobbyID)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        friendLobbiesToDequeue.Enqueue(cachedLobbyID);
                }

                while (friendLobbiesToDequeue.Count > 0)
                {
                    string gone = friendLobbiesToDequeue.Dequeue();
                    _friendLobbies.Remove(gone);
                }
            }

            if (_friendLobbyRefreshRateLimiter.Ready && _lobbySearchRateLimiter.Ready)
            {
                //grab a new lobby if there are any we don't have yet
                string lobbyToFetch = "";
                // When several friends have uncached lobbies, the last one in the list is chosen.
                foreach (NetworkUserInfo friend in _friends)
                {
                    if (!string.IsNullOrEmpty(friend.LobbyID) && GetFriendLobby(friend.LobbyID) == null && ShouldUdpateFriendLobby(friend))
                        lobbyToFetch = friend.LobbyID;
                }

                lock (_friendLobbyLock)
                {
                    // With nothing new to fetch, the cached lobby with the oldest FetchedTime is
                    // refreshed. Example: entries fetched 30 s and 90 s ago refresh the 90 s one.
                    // Null placeholders are skipped.
                    if (string.IsNullOrEmpty(lobbyToFetch))
                    {
                        //pull the oldest lobbies first
                        LobbyInfo lobbyToClear = null;
                        System.TimeSpan lobbyToClearAge = TimeSpan.MinValue;
                        //grab a new cached lobby if there was nothing new
                        foreach (KeyValuePair<string, LobbyInfo> pair in _friendLobbies)
                        {
                            if (pair.Value != null)
                            {
                                System.TimeSpan age = (DateTime.Now - pair.Value.FetchedTime);
                                if (lobbyToClear == null || (age.TotalSeconds > lobbyToClearAge.TotalSeconds))
                                {
                                    lobbyToClear = pair.Value;
                                    lobbyToClearAge = age;
                                    lobbyToFetch = pair.Key;
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(lobbyToFetch))
                {
                    EnqueueFetchFriendLobby(lobbyToFetch, true);
                    // The refresh limiter is spent only when a lookup was actually queued.
                    _friendLobbyRefreshRateLimiter.Increment();
                }

            }
        }
        public void ClearFindRules()
        {
            _findrules.Clear();
        }


        public virtual void UpdateLobbyExtraInfo(string infoName, object data)
        {
            if (!AdditionalLobbyInfo.ContainsKey(infoName))
            {
                AdditionalLobbyInfo.Add(infoName, new VariableData(data));
            }
            else
            {
                // An equal value marks nothing dirty, so no push is triggered.
                if (AdditionalLobbyInfo[infoName].Equals(data))
                    return;
                else
                    AdditionalLobbyInfo[infoName].SetData(data);
            }
            _lobbyExtraInfoDirty = true;
        }

        public virtual void RemoveLobbyExtraInfo(string infoName)
        {
            int oldCount = AdditionalLobbyInfo.Count;
            AdditionalLobbyInfo.Remove(infoName);
            _lobbyExtraInfoDirty = (AdditionalLobbyInfo.Count != oldCount);
        }

        protected virtual void PushLobbyExtraInfo()
        {
            _lobbyExtraInfoDirty = false;
            _lobbyExtraInfoUpdateRateLimiter.Increment();
        }

        public virtual void UpdateMemberInfo(string infoName, object data)
        {
            if (!MemberInfo.ContainsKey(infoName))
            {
                MemberInfo.Add(infoName, new VariableData(data));
            }
            else
            {
                if (MemberInfo[infoName].Equals(data))
                    return;
                else
                    MemberInfo[infoName].SetData(data);
            }
            _memberInfoDirty = true;
        }

        /// <summary>
        /// this is a replacement for changing to the neo lobby, which for a PS4 / PS5
        /// game is no longer valild since we can't use the neo lobbies (we cant do cross platform)
        /// </summary>
        public virtual void PushMemberInfo()
        {
            _memberInfoDirty = false;
        }

        /// <summary>
        /// Used to search the channel for lobbies we can join. autoJoin can
        /// use this in a cyclic manner continually to keep you in the network
        /// game.
        /// </summary>
        /// <param name="autoJoin">do you want to automatically get into a lobby you found
        /// or continue searching until you specfically leave the network service or search
        /// by specific lobby</param>
        /// <param name="lobbyId">passing this separate ID will tell the network manager to search
        /// for that lobby only and enter it if it can be found</param>
        public virtual void FindGames(bool autoJoin, string lobbyId = null)
        {
            AutoJoinGames = autoJoin;
        }

        /// <summary>
        /// Searches for a specific lobby id. If found, this will make the NM
        /// trying to join that. If the lobby is not found, the NM will disconnect
        /// </summary>
        /// <param name="lobbyId"></param>
        public virtual void FindSpecificLobbyToJoinAndJoin(string lobbyId)
        {
            DesiredState = NetworkSessionState.JoiningInvite;
            _lobbyToFind = lobbyId;
        }

        protected void TransitionToDesiredState()
        {
            // States other than these three start nothing.
            switch (DesiredState)
            {
                case NetworkSessionState.CreatingGame:
                    HostGame(_gameType, _maxPlayers);
                    break;
                case NetworkSessionState.JoiningGame:
                    JoinGame(_lobbyToJoin);
                    break;
                case NetworkSessionState.JoiningInvite:
                    JoinLobbyInvite(_inviteToJoin);
                    break;
            }
        }

        public virtual void JoinGame(LobbyInfo lobby)
        {
            // Disconnect(true) does not overwrite DesiredState, so JoiningGame set just after is
            // what remains desired.
            Disconnect(true);
            LastNetworkError = NetworkError.None;
            DesiredState = NetworkSessionState.JoiningGame;
            _lobbyToJoin = lobby;
        }

        public void DelayedDisconnect()
        {
            _delayedDisconnect = true;
        }

        public virtual void Disconnect(bool transition = false)
        {
            // Runs when not yet disconnected, or when an explicit disconnect arrives while another
            // state is still desired, such as a pending join while disconnected. With transition
            // true, DesiredState is left alone so the caller's next state (join or invite)
            // survives the disconnect.
            if (CurrentState != NetworkSessionState.Disconnected || (!transition && DesiredState != NetworkSessionState.Disconnected))
            {
                CurrentState = NetworkSessionState.Disconnecting;
                if (!transition)
                    DesiredState = NetworkSessionState.Disconnected;

                PlayerManager.Singleton.Synched = false;
                AutoJoinGames = false;

                // Packet, join and sync data are discarded before members are cleared, so nothing
                // queued for the old lobby reaches the next one.
                if (_packetManager != null)
                    _packetManager.ResetAllPackets();
                PacketPrepareJoinGame.DiscardJoinData();
                PacketSyncGame.ConsumeSyncImport();
                ClearMembers();
                _syncGameRequests.Clear();
                ReceivedGameSync = false;
                ShouldRequestSyncGame = false;

                _delayedDisconnect = false;
            }
        }

        protected void ClearMembers()
        {
            // Unlike RemoveMember, every member's connection is closed here, local ones included.
            // NetInfo is then detached from every player.
            lock (_memberLock)
            {
                foreach (NetworkUserInfo user in _members)
                {
                    CloseConnection(user);
                }
                _members.Clear();
            }

            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                player.NetInfo = null;
            }
        }

        /// <summary>
        /// This should add a local guest to the network message plane
        /// and handle any needed channel setup
        /// </summary>
        /// <param name="input"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        virtual public NetworkUserInfo AddLocalGuest(SyrirenInputType input, ulong handle)
        {
            NetworkUserInfo ret = CreateNetworkUserInfo(true);
            AddMember(ret);

            return ret;
        }

        /// <summary>
        /// New local members are flagged for sync and remote ones are not. The add is refused once
        /// the member count reaches _maxPlayers.
        /// </summary>
        protected virtual bool AddMember(NetworkUserInfo user)
        {
            if (GetMemberCount() < _maxPlayers)
            {
                user.NeedsSync = user.IsLocal;
                lock (_memberLock)
                {
                    _members.Add(user);
                }
                return true;
            }
            return false;
        }

        public virtual void RemoveMember(NetworkUserInfo user)
        {
            if (user != null)
            {
                lock (_memberLock)
                {
                    _members.Remove(user);
                    // Local users are removed without closing a connection.
                    if (!user.IsLocal)
                        CloseConnection(user);
                }
            }
        }

        protected virtual void CloseConnection(NetworkUserInfo user) { }

        public NetworkUserInfo GetMemberInfo(uint index)
        {
            NetworkUserInfo ret = null;
            lock (_memberLock)
            {
                // Out-of-range indexes return null.
                if (index < _members.Count)
                    ret = _members[(int)index];
            }

            return ret;
        }

        public uint GetMemberCount()
        {
            uint ret = 0;
            lock (_memberLock)
            {
                ret = (uint)_members.Count;
            }

            return ret;
        }

        struct InputHandlePair
        {
            public SyrirenInputType InputType;
            public ulong InputHandle;

            public InputHandlePair(SyrirenInputType inputType, ulong handle)
            {
                InputType = inputType;
                InputHandle = handle;
            }
        }

        public void QueueSlotSave(NetworkUserInfo user, SyrirenInputType input, ulong handle)
        {
            _approvedGuestRequestsReadyToSend.Enqueue(new KeyValuePair<NetworkUserInfo, InputHandlePair>(user, new InputHandlePair(input, handle)));
        }

        public virtual void AddRule(NetworkFindRules rule)
        {
            _findrules.Add(rule);
        }

        public virtual void AddMatchmakingInfo(string i_sRuleName, int i_value)
        {

        }

        /// <summary>
        /// This is a special out off band UI type event launching call
        /// that should only be used by network managers that actually
        /// generate the UI in which they are based
        /// </summary>
        /// <param name="i_playerID"></param>
        public virtual void ShowLobbyInviteWindow(int i_playerID)
        {
        }

        public virtual void InviteNetworkUser(NetworkUserInfo user)
        {
            user.Invite(_currentLobbyId);
        }

        /// <summary>
        /// This should never be used in multithread scenarios
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private Packet AllocatePacket(int size)
        {
            var sw = Stopwatch.StartNew();
            lock (allocationLock)
            {
                if (sw.ElapsedMilliseconds > 5)
                    _log.Warn("Lost {0} ms while waiting for allocating packet", sw.ElapsedMilliseconds);

                KeyValuePair<int, Queue<Packet>> pair = new KeyValuePair<int, Queue<Packet>>();
                foreach (KeyValuePair<int, Queue<Packet>> p in _packetsPool)
                    if (p.Key >= size)
                    {
                        pair = p;
                        break;
                    }

                Packet packet = null;
                if (pair.Value == null)
                {
                    _packetsPool[size] = new Queue<Packet>();
                }
                else
                {
                    packet = pair.Value.Count > 0 ? pair.Value.Dequeue() : null;
                }
                if (packet == null)
                {
                    packet = new Packet();
                    packet.Size = size;
                    packet.Payload = new byte[size];
                }
                else
                {
                    // A reused packet keeps its larger Payload, so Size (the bytes to send) can be
                    // smaller than Payload.Length. Code reading a packet must go by Size, not the
                    // array length.
                    packet.Size = size;
                }
                return packet;
            }
        }

        private void Recycle(Packet packet)
        {
            var sw = Stopwatch.StartNew();
            lock (allocationLock)
            {
                if (sw.ElapsedMilliseconds > 5)
                    _log.Warn("Lost {0} ms while waiting for recycling packet", sw.ElapsedMilliseconds);

                Queue<Packet> packetQueue;
                // Pooled by Payload.Length, not Size, so a 512-byte array reused for a 300-byte
                // send goes back to the 512 bucket.
                if (!_packetsPool.TryGetValue(packet.Payload.Length, out packetQueue))
                {
                    packetQueue = new Queue<Packet>();
                    _packetsPool[packet.Payload.Length] = packetQueue;
                }
                packetQueue.Enqueue(packet);
            }
        }

        protected void SendPacketToAll(Packet packet, bool reliable)
        {
            lock (_memberLock)
            {
                foreach (NetworkUserInfo member in _members)
                {
                    // Local members and guests are never sent packets directly.
                    if (!member.IsLocal && !member.IsGuest)
                        SendPacketTo(member, packet, reliable);
                }
            }
        }

        protected virtual void SendPackets()
        {
            if (_packetManager != null)
            {
                foreach (PacketData p in _packetManager.Packets)
                {
                    if (p.Used)
                    {
                        // The packet's streams are read under its InUseMutex, so a writer taking
                        // the same mutex cannot append while they are copied out.
                        lock (p.InUseMutex)
                        {
                            foreach (MemoryStream stream in p.UsedPacketStreams)
                            {
                                // Position is the number of bytes written so far. The stream is
                                // rewound before reading so the copy starts at byte 0.
                                int length = (int)stream.Position;
                                if (length > 0)
                                {
                                    var packet = AllocatePacket(length);
                                    stream.Seek(0, SeekOrigin.Begin);
                                    stream.Read(packet.Payload, 0, length);

                                    if (p.User != null)
                                        SendPacketTo(p.User, packet, p.Reliable);
                                    else
                                        SendPacketToAll(packet, p.Reliable);

                                    // Only a debug note. The first payload byte is logged as the
                                    // packet type.
                                    if (length > 1100)
                                        _log.Debug("PacketSize large {0} (type = {1})", length, packet.Payload[0]);
                                }
                            }
                        }
                    }
                }
                // Everything written this tick has now been handed to SendPacketTo, so all packets
                // are cleared. Each write is therefore sent at most once.
                _packetManager.ResetAllPackets();
            }
        }

        protected virtual void SendPacketTo(NetworkUserInfo member, Packet packet, bool reliable)
        {
        }

        public virtual bool TryAutoConnect()
        {
            return false;
        }

        public virtual void ReceivePackets()
        {
        }

        public virtual void LogIn(bool forceRetry = false)
        {
            LastNetworkError = NetworkError.None;
        }

        public virtual void LogOut()
        {
            _invites.Clear();
            Disconnect(false);
        }

        public virtual bool IsPlayerStillInGame(NetworkUserInfo userInfo)
        {
            bool ret = false;
            lock (_memberLock)
                ret = _members.Contains(userInfo);
            return ret;
        }

        RateLimiter _pingRateLimiter = new RateLimiter(1, 8);
        protected bool mIsDisposed;

        public virtual void Tick(float deltaTime)
        {
            // Cleared at the start of every Tick, so a value set later in the tick is seen until
            // the next Tick.
            HostJustChanged = false;
            
            lock (_memberLock)
            {
                foreach (NetworkUserInfo member in _members)
                {
                    // Only remote members age. Assigning CurrentSender resets the counter to 0.
                    if (!member.IsLocal)
                        member.LastPlayerUpdate += deltaTime;
                }
            }

            RemoveExpiredInvites();
            if (PacketMan != null)
                PacketMan.Tick(deltaTime);

            bool hasRemotePlayersOrGuests = PlayerManager.Singleton.HasNetworkPlayers() || GetRemoteUserCount() > 0;


            if (AutoJoinGames && IsLobbyListReady() && ContextManager.Singleton.Loading == false
                     && IsLobbyListReady() && hasRemotePlayersOrGuests == false && AllowPlayersToJoin)
            {
                if (Lobbies.Count > 0)
                {
                    // Exactly one lobby is joined: the one whose position matches the random pick.
                    // After that, selection is negative and later lobbies are skipped.
                    int selection = CalteRia.Helper.SyrirenMath.GetRandom(0, Lobbies.Count - 1);

                    foreach (LobbyInfo lobby in Lobbies)
                    {
                        if (selection == 0)
                        {
                            // Once, so the next ticks do not join again while this join is under way.
                            AutoJoinGames = false;
                            JoinGame(lobby);
                        }
                        selection--;
                    }
                }
            }

            //run one friend lookup if we're not already checking
            if (IsLoggedIn &&
                _lobbySearchRateLimiter.Tick(deltaTime) &&
                _friendLobbiesToFetchLobbies.Count > 0 &&
                string.IsNullOrEmpty(_fetchingFriendLobbyID))
            {
                string lobbyToFetch = _friendLobbiesToFetchLobbies.Dequeue();
                FetchFriendLobby(lobbyToFetch);
            }

            if (IsConnected)
            {
                // Written before SendPackets so the request goes out to the host in this same
                // tick.
                if (ShouldRequestSyncGame)
                {
                    NetworkManager.Singleton.PacketMan.Write(PacketType.RequestSyncGame, null, true, NetworkManager.Singleton.Host);

                    ShouldRequestSyncGame = false;
                }

                NetworkManager.Singleton.PacketMan.Write(PacketType.Connection, null, false, null);

                if (PacketPrepareJoinGame.JoinReady && !PacketPrepareJoinGame.JoinDisabled)
                {
                    PacketPrepareJoinGame.ApplyJoinData();
                }

                // Outgoing packets are flushed before incoming ones are read each tick.
                this.SendPackets();
                this.ReceivePackets();

                MessageSystem.Singleton.SendQueuedNetworkMessages();

                ProcessSyncGameRequests();

                // A positive LobbyUpdateFrequency forces a lobby push periodically even without
                // changes.
                if (this.LobbyUpdateFrequency > 0)
                {
                    _lobbyUpdateTimer += deltaTime;
                    if (_lobbyUpdateTimer >= LobbyUpdateFrequency)
                    {
                        _lobbyUpdateTimer = 0;
                        _lobbyExtraInfoDirty = true;
                    }
                }

                // Dirty lobby info waits for the limiter rather than being dropped, so updates are
                // delayed, not lost.
                if (_lobbyExtraInfoUpdateRateLimiter.Tick(deltaTime))
                {
                    if (_lobbyExtraInfoDirty)
                        PushLobbyExtraInfo();
                }

                if (_memberInfoDirty)
                    PushMemberInfo();

                ValidateChannels(deltaTime);

                // The ping limiter is spent only when there is a remote player to answer.
                if (_pingRateLimiter.Tick(deltaTime))
                {
                    if (HasRemotePlayers)
                    {
                        _pingRateLimiter.Increment();
                        NetworkManager.Singleton.PacketMan.Write(PacketType.PingTest, PacketPing.PingType.Request, false, null);
                    }
                }
                PacketPing.ParseQueue();
            }

            // Handled after the connected block, so this tick's packets are already sent.
            if (_delayedDisconnect) Disconnect();

            //try and log in if everything is ready
            if (!ContextManager.Singleton.Loading && PlayerManager.Singleton.Players.Count > 0)
            {
                TryAutoConnect();
            }
            // Approved guest requests are queued by QueueSlotSave and written here, reliably, to
            // the requesting user. They go out with the next SendPackets.
            while (_approvedGuestRequestsReadyToSend.Count > 0)
            {
                var userAndArg = _approvedGuestRequestsReadyToSend.Dequeue();
                this.PacketMan.Write(PacketType.RequestGuestJoinLobby, new PacketRequestGuestJoin.RequestJoinInfo(userAndArg.Value.InputType, userAndArg.Value.InputHandle, PacketRequestGuestJoin.GuestRequestType.HostAccept), true, userAndArg.Key);
            }

            RefreshFriendsLobbies(deltaTime);
        }

        private void FindOtherInstanceAndLobby()
        {
        }

        public virtual void JustEnteredLobby(string lobbyId, bool created)
        {
            PacketPing.Reset();
            // A joining player sits on INVALID_CHANNEL until a channel is set, which spares it
            // from channel kicks. Both dirty flags force the lobby and member data to be pushed on
            // the next connected Tick.
            if (!created)
                SetChannel(INVALID_CHANNEL);

            _lobbyExtraInfoDirty = true;
            _memberInfoDirty = true;
        }

        /// <summary>
        /// This function submits a request to the current host of this lobby to
        /// request the sync game message to a network player. The next time a
        /// call is made to process sync game requests that are waiting (
        /// ProcessSyncGameRequest(s)), a sync message will be sent to this player,
        /// suspend player initialization code until the stream is done being imported,
        /// and then finish player initialization.
        /// </summary>
        /// <param name="playerInfo"></param>
        /// <returns>returns true if the user is a candidate for sync (must be a network player, not a local player)</returns>
        public bool AddSyncGameRequest(PlayerInfo playerInfo)
        {
            // NetInfo must be set. Guests and local users are refused. A repeat request is not
            // added again but still returns true.
            NetworkUserInfo targetUser = playerInfo.NetInfo;
            if (targetUser.IsGuest || targetUser.IsLocal)
            {
                _log.Debug("NetworkManagerBase.AddSyncGameRequest: target={0} {1} - target user is not permitted to request sync (IsGuest = {2}, IsLocal = {3}). ignoring.", targetUser.GetUniqueID(), targetUser.DisplayName, targetUser.IsGuest, targetUser.IsLocal);
                return false;
            }

            if (!_syncGameRequests.Contains(playerInfo))
            {
                _log.Debug("NetworkManagerBase.AddSyncGameRequest: target={0} {1} - added sync request for target user", targetUser.GetUniqueID(), targetUser.DisplayName);
                _syncGameRequests.Add(playerInfo);
            }
            return true;
        }

        /// <summary>
        /// This function will process any sync requests that have yet to be synced
        /// Note that sync requests will not be processed in the middle of a loading
        /// screen, as the resultant data could end up being out of date should the
        /// world be re-initialized. As such, any currently waiting sync message
        /// will not process until loading screens are finished.
        /// 
        /// Note that this function performs actions that could be considered time
        /// consuming, including (possibly) serializing the entire game world and
        /// sending it accross the network.
        /// </summary>
        public void ProcessSyncGameRequests()
        {
            // Requests wait in the list while a load is running, except in DelayEnd, and until the
            // context is ready. They are cleared only after all have been processed.
            if (ContextManager.Singleton.Loading == false || ContextManager.Singleton.State == ContextManager.LoadingState.DelayEnd)
            {
                if (ContextManager.Singleton.CurrentContext.IsReadyToGameSync)
                {
                    foreach (PlayerInfo playerInfo in _syncGameRequests)
                    {
                        ProcessSyncGameRequest(playerInfo);
                    }

                    _syncGameRequests.Clear();
                }
            }
        }

        /// <summary>
        /// This function will actually send an actual game sync message (asynchronously) to the
        /// target user
        /// </summary>
        /// <param name="playerInfo"></param>
        public void ProcessSyncGameRequest(PlayerInfo playerInfo)
        {
            NetworkUserInfo targetUser = playerInfo.NetInfo;

            _log.Debug("NetworkManagerBase.ProcessSyncGameRequest: target={0} {1} - generating sync message for target user...", targetUser.GetUniqueID(), targetUser.DisplayName);

            PacketSyncGame.SyncExport export = PacketSyncGame.GenerateSyncExport(targetUser);
            // Nothing in this loop changes export, so each Write must advance it toward Done or
            // this never returns.
            while (export.Done == false)
            {
                NetworkManager.Singleton.PacketMan.Write(PacketType.SyncGame, export, true, targetUser);
            }
            _log.Debug("NetworkManagerBase.ProcessSyncGameRequest: target={0} {1} - sending complete!", targetUser.GetUniqueID(), targetUser.DisplayName);
        }

        float _delayContextValidation = 0;

        RateLimiter _validateChannelsRateLimiter = new RateLimiter(1, 15);

        /// <summary>
        /// This function is used for artificial platform segregation inside lobbies
        /// so that platform owners can punish people that are exiting games inside their
        /// lobbies to join games in other platform owner's lobbies (chiefly sony)
        /// </summary>
        private void ValidateChannels(float deltaTime)
        {
            // After DelayContextValidation this counts down 5 units of deltaTime before any check.
            // It only runs while connected, because Tick calls it only then.
            if(_delayContextValidation > 0)
            {
                _delayContextValidation -= deltaTime;
                return;
            }

            if (IsHost)
            {
                if (ContextManager.Singleton.State == ContextManager.LoadingState.None ||
                    ContextManager.Singleton.State == ContextManager.LoadingState.DelayEnd)
                {
                    if (_validateChannelsRateLimiter.Tick(deltaTime))
                    {
                        List<PlayerInfo> kickedPlayers = new List<PlayerInfo>();
                        //always make the update, IE: you can always kick people for being in the wrong channel
                        PlayerInfo hostPlayer = PlayerManager.Singleton.LocalHostPlayer;
                        //it is possible in an offline game that the host will have null in their player info
                        if (hostPlayer != null && hostPlayer.NetInfo != null)
                        {
                            byte currentChannel = hostPlayer.NetInfo.Channel;
                            // A host with no valid channel kicks nobody. Players still on
                            // INVALID_CHANNEL, such as those who just joined, and guests are never
                            // kicked.
                            if (currentChannel != INVALID_CHANNEL)
                            {
                                foreach (PlayerInfo other in PlayerManager.Singleton.Players)
                                {
                                    if(other != null && other.IsNetworkPlayer && other.NetInfo != null && !other.NetInfo.IsGuest &&
                                        other.NetInfo.Channel != currentChannel && other.NetInfo.Channel != INVALID_CHANNEL)
                                    {
                                        kickedPlayers.Add(other);
                                    }
                                }
                            }
                        }

                        if(kickedPlayers.Count > 0)
                        {
                            foreach (PlayerInfo other in kickedPlayers)
                            {
                                PacketMan.Write(PacketType.IllegalContextKick, other.PlayerID, true, other.NetInfo);
                            }
                            // The limiter is spent only when kicks were sent, so a clean check
                            // does not delay the next one.
                            _validateChannelsRateLimiter.Increment();
                        }
                    }
                }
            }
        }


        //kick a player from the lobby
        virtual public void KickPlayer(NetworkUserInfo user) { }
        virtual public void ReportPlayer(NetworkUserInfo user, ReportReason reason) { }

        public virtual void InviteFriend(int i_iFriendIndex)
        {
        }

        public uint GetRemoteUserCount()
        {
            uint ret = 0;

            lock (_memberLock)
            {
                foreach (NetworkUserInfo member in _members)
                {
                    if (!member.IsLocal)
                        ret++;
                }
            }

            return ret;
        }

        virtual public ulong GetRemoteUserID(int i_iUser) { return 0; }

        virtual protected void LaunchGame() { }



        public virtual void RenderDebug()
        {
            if (!DebugSettings.Singleton.Network.Enabled) return;

            if (IsConnected && DebugSettings.Singleton.Network.PacketManager)
                PacketMan.RenderDebug();

            Vector2 pos = new Vector2(10.0f, 10.0f);
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "Ready: " + Ready.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "AccountID: " + AccountID.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "IsConnected: " + IsConnected.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "IsCreateGameReady: " + IsCreateGameReady().ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "IsLobbyListReady: " + IsLobbyListReady().ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "IsHost: " + IsHost.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "GameType: " + GameType.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "AllowPlayersToJoin: " + AllowPlayersToJoin.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "ImNotAlone: " + HasRemotePlayers.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "RemoteUserCount: " + GetRemoteUserCount().ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "HasNetworkPlayers: " + PlayerManager.Singleton.HasNetworkPlayers().ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "CurrentState: " + CurrentState.ToString(), Color.White, Color.Black);
            pos.Y += 8;
            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, pos, "DesiredState: " + DesiredState.ToString(), Color.White, Color.Black);
        }

        //these are the values that are generic enough that one function can handle them acordingly
        virtual public bool IsCreateGameReady() { return true; }
        virtual public bool IsLobbyListReady() { return !FindingGames; }

        #region IDisposable Members

        ~NetworkManagerBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disconnect runs only on an explicit Dispose. The finalizer path does nothing because
            // it must not touch other managed objects.
            if (disposing && !mIsDisposed)
            {
                mIsDisposed = true;
                Disconnect();
            }
        }
        #endregion
    }
}
