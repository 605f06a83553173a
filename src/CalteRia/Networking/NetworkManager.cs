/*
 * Runs the game's online sessions on Epic Online Services. It logs in, searches for, creates and
 * joins lobbies, publishes lobby and member attributes, follows friends and their lobbies through
 * presence, and moves game packets over a peer-to-peer socket. Public calls such as HostGame,
 * FindGames and JoinGame start asynchronous SDK requests. Their callbacks update CurrentState and
 * DesiredState and often end in TransitionToDesiredState. Entering a lobby subscribes to
 * notifications and expands each member's GUESTS bitmask into one member entry per bit; Disconnect
 * and OnLeaveLobby undo this. Tick does the polling work, and display names are cached in
 * _userInfoMapping behind _userInfoRequestsLock.
 */
using Epic.OnlineServices.Sanctions;
using Epic.OnlineServices.UserInfo;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.DLC;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Menu;
using CalteRia.Player;
using CalteRia.Types;
using CalteRia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalteRia.Networking {
    public class NetworkManager : NetworkManagerBase {
        /// <summary>
        /// Written into each hosted lobby's VERSION attribute and required wherever a lobby is
        /// found or joined. FindGames filters on equality, and OnLobbySearchFinished,
        /// JoinGameByLobbyDetails and JoinGame reject a lobby whose VERSION is missing or
        /// different.
        /// </summary>
        const int CURRENT_VERSION = 3;
        /// <summary>
        /// Name of the peer-to-peer socket. ReceivePackets drops packets on any other socket name,
        /// and OnIncomingConnectionRequest does not answer requests for one.
        /// </summary>
        const string SOCKET_NAME = "GAME";

        /// <summary>
        /// The host and joiners share these attribute keys. NAME is used twice: as a lobby
        /// attribute holding "&lt;product user id&gt;;&lt;display name&gt;", and as a member
        /// attribute holding the plain name.
        /// </summary>
        const string VERSION_ATTRIBUTE_KEY = "VERSION";
        const string MEMBERNAME_ATTRIBUTE_KEY = "NAME";
        /// <summary>
        /// Member attribute holding the bitmask of that member's local players; SyncPlayerMembers
        /// expands it into one member entry per set bit.
        /// </summary>
        const string GUESTS_ATTRIBUTE_KEY = "GUESTS";
        const string CHANNEL_ATTRIBUTE_KEY = "CHANNEL";
        /// <summary>
        /// Holds max players minus current member entries; FindGames compares it against the number
        /// of local players.
        /// </summary>
        const string SLOTSAVAILABLE_ATTRIBUTE_KEY = "SLOTS";
        /// <summary>
        /// Readers take the full player cap from this attribute in preference to the SDK's
        /// MaxMembers, which PushLobbyExtraInfo lowers by the guest count.
        /// </summary>
        const string MAXMEMBERS_ATTRIBUTE_KEY = "MAXMB";
        const string LOCKED_ATTRIBUTE_KEY = "LOCKED";
        const string PLATFORM_ATTRIBUTE_KEY = "PLATFORM";
        const string GAMETYPE_ATTRIBUTE_KEY = "GAMETYPE";
        const string DLCREQUIREMENT_ATTRIBUTE_KEY = "DLC";

        /// <summary>
        /// Key of the presence record that carries the current lobby id; UpdateJoinInfo writes it
        /// and OnPresenceChanged reads it from friends.
        /// </summary>
        const string LOBBYID_PRESENCE_KEY = "LOBBY_ID";

        /// <summary>
        /// Serves both as the size of the receive buffer and as the largest packet ReceivePackets
        /// asks the SDK for.
        /// </summary>
        const uint MAX_PACKET_SIZE = 16000;

        /// <summary>
        /// Bucket id of the lobby we are in. It is set from GetBucketId when creating and from the
        /// lobby info on entry, and PushLobbyExtraInfo sends it again.
        /// </summary>
        string _currentBucketId = "";
        /// <summary>
        /// CreateLobbyInternal increments this limiter on every call; Tick retries a failed
        /// creation only when the limiter's Tick returns true.
        /// </summary>
        RateLimiter _lobbyCreationRateLimiter = new RateLimiter(26, 60);

        /// <summary>
        /// Also requires an Epic login, so a lost login reads as disconnected even while the base
        /// session state does not.
        /// </summary>
        public override bool IsConnected { get { return base.IsConnected && IsLoggedIn; } }

        public override bool Ready { get { return base.Ready && IsLoggedIn; } }

        public override bool RefreshingFriendList { get { return _refreshingFriendsList; } }

        public override bool SupportsFriendsLists { get { return true; } }

        /// <summary>
        /// The list counts as fresh for ten minutes after the last completed refresh. The start
        /// value a year back makes the first FetchFriends always query.
        /// </summary>
        public override bool FriendsListUpToDate { get { return (DateTime.Now - _lastFriendsListUpdate).TotalMinutes < 10; } }

        public override bool IsLoggedIn { get { return EpicHelper.IsLoggedIn; } }

        public override bool IsLoggingIn { get { return EpicHelper.IsLoggingIn; } }

        public override bool FailedLastLogging { get { return EpicHelper.FailedLastLogging; } }

        public override string LastLogInResultString { get { return EpicHelper.LastLogInResultString; } }

        /// <summary>
        /// Outside a lobby (not connected, or no lobby details) the local side counts as host.
        /// Inside a lobby, _isHost tells whether the local user owns it; it is set in
        /// JustEnteredLobby and on a Promoted status.
        /// </summary>
        public override bool IsHost { get { return (IsConnected && _currentLobbyDetails != null) ? _isHost : true; } }

        /// <summary>
        /// Joining and Creating read DesiredState, so they are already true while the SDK request
        /// is still in flight.
        /// </summary>
        public bool Joining { get { return DesiredState == NetworkSessionState.JoiningGame || DesiredState == NetworkSessionState.JoiningInvite; } }

        public bool Creating { get { return DesiredState == NetworkSessionState.CreatingGame; } }

        /// <summary>
        /// Only one friend-lobby search runs at a time; OnFriendLobbySearchFinished clears
        /// _currentFriendSearch on every outcome.
        /// </summary>
        public override bool CanSearchFriendLobby { get { return base.CanSearchFriendLobby && _currentFriendSearch == null; } }

        public override bool FindingGames { get { return base.FindingGames || _currentSearch != null; } }

        /// <summary>
        /// Non-null while a lobby search is in flight. It blocks further searches and keeps
        /// IsLobbyListReady false until OnLobbySearchFinished clears it.
        /// </summary>
        Epic.OnlineServices.Lobby.LobbySearch _currentSearch = null;
        Epic.OnlineServices.Lobby.LobbySearch _currentFriendSearch = null;

        /// <summary>
        /// Details handle of the lobby we are in. It is copied in JustEnteredLobby and cleared in
        /// OnLeaveLobby, and attribute reads in the update callbacks and SyncPlayerMembers go
        /// through it.
        /// </summary>
        Epic.OnlineServices.Lobby.LobbyDetails _currentLobbyDetails = null;

        /// <summary>
        /// A notification id of zero means not registered. The subscribe methods only register when
        /// the id is zero, and the unsubscribe methods reset it to zero.
        /// </summary>
        ulong _connectionNotificationId = 0;
        ulong _disconnectNotificationId = 0;
        ulong _interruptConnectionNotificationId = 0;
        ulong _establishedConnectionNotificationId = 0;

        ulong _lobbyUpdateNotificationId = 0;
        ulong _memberUpdateNotificationId = 0;
        ulong _memberStatusNotificationId = 0;

        /// <summary>
        /// Registered once after a successful login in LoginResult, unlike the per-lobby
        /// notifications above, which Disconnect removes.
        /// </summary>
        ulong _joinLobbyAcceptedNotificationId = 0;
        ulong _lobbyInviteAcceptedNotificationId = 0;
        ulong _lobbyInviteReceivedNotificationId = 0;
        ulong _presenceChangeNotificationId = 0;

        /// <summary>
        /// Default socket, used for notifications, for closes and for sends to peers with no stored
        /// socket; Init sets its name.
        /// </summary>
        Epic.OnlineServices.P2P.SocketId _socket;

        bool _isHost = false;

        /// <summary>
        /// Cache mapping product user ids to user info, used for display names. Once a key is
        /// present, GetDisplayName queues no further lookup for that user.
        /// </summary>
        Dictionary<Epic.OnlineServices.ProductUserId, Epic.OnlineServices.UserInfo.UserInfoData?> _userInfoMapping = new();
        /// <summary>
        /// Product user ids waiting for a display-name lookup; FetchNextDisplayName moves all of
        /// them into _queriedUserIds as one batch.
        /// </summary>
        List<Epic.OnlineServices.ProductUserId> _userInfoRequests = new();
        /// <summary>
        /// Guards _userInfoRequests and the mapping reads and writes in GetDisplayName,
        /// ParseLobbyNames, GetLocalName and the lookup callbacks.
        /// </summary>
        object _userInfoRequestsLock = new();

        /// <summary>
        /// Members with a kick request in flight. It prevents a second kick for the same member and
        /// is emptied when OnKickMember reports back, on entering a lobby, on disconnect and on
        /// losing the host role.
        /// </summary>
        List<NetworkUserInfo> _usersToKick = new();

        /// <summary>
        /// Set when creation failed because the lobby id already exists; Tick then calls
        /// CreateLobbyInternal again once the rate limiter allows.
        /// </summary>
        bool _attemptLobbyCreation = false;

        /// <summary>
        /// The batch of ids currently being looked up. A non-null value means a lookup is in
        /// flight, and Tick will not start another.
        /// </summary>
        Epic.OnlineServices.ProductUserId[] _queriedUserIds = null;

        /// <summary>
        /// Asks Tick to republish the local GUESTS member attribute the next time it runs while
        /// connected.
        /// </summary>
        bool _playerGuestsDirty = false;

        DateTime _lastFriendsListUpdate = DateTime.Now.AddYears(-1);
        bool _refreshingFriendsList = false;

        /// <summary>
        /// Starts a day back so the first host or join runs a sanctions query;
        /// ShouldCheckForSanctions compares against a 60-second window.
        /// </summary>
        DateTime _lastSanctionCheck = DateTime.Now.AddDays(-1);
        /// <summary>
        /// Expiry of the last sanction copied in the most recent query; ValidateSanctions shows the
        /// time left until it.
        /// </summary>
        DateTime _sanctionExpiry = DateTime.Now;
        bool _hasMatchmakingSanctions = false;
        /// <summary>
        /// Prevents overlapping sanctions queries. The query callback resets it whatever the
        /// result.
        /// </summary>
        bool _checkingForSanctions = false;

        /// <summary>
        /// EpicHelper is initialised before the SDK constant is read and before base.Init runs. The
        /// socket name is set here so every later subscription, send and close carries the GAME
        /// socket.
        /// </summary>
        protected override void Init() {
            EpicHelper.Init();

            BUCKETID_ATTRIBUTE = (string)Epic.OnlineServices.Lobby.LobbyInterface.SEARCH_BUCKET_ID;

            _socket.SocketName = SOCKET_NAME;
            base.Init();
        }

        /// <summary>
        /// Adds a display name for a user to the cache. Entries with an empty DisplayName are
        /// dropped, and an existing entry is replaced only when force is set, as the
        /// external-account and friend lookups do. The method takes no lock itself; ParseLobbyNames
        /// and OnQueryProductUserIdMappings call it while holding _userInfoRequestsLock.
        /// </summary>
        public void AddInfoMappingRequest(Epic.OnlineServices.ProductUserId user, Epic.OnlineServices.UserInfo.UserInfoData userInfo, bool force = false) {
            if (!string.IsNullOrEmpty((string)userInfo.DisplayName)) {
                if (!_userInfoMapping.ContainsKey(user)) {
                    _log.Debug($"Adding info mapping {userInfo.DisplayName}[{user.ToString()}].");
                    _userInfoMapping.Add(user, userInfo);
                } else if (force) {
                    _log.Debug($"Forcing info mapping {userInfo.DisplayName}[{user.ToString()}].");
                    _userInfoMapping[user] = userInfo;
                }
            }
        }

        /// <summary>
        /// Returns a cached name without waiting. The local user resolves through GetLocalName. An
        /// unknown user yields an empty string and is queued once for the next FetchNextDisplayName
        /// batch. A cached null entry also yields an empty string and is not queued again.
        /// </summary>
        public string GetDisplayName(Epic.OnlineServices.ProductUserId userId, bool allowNickname = true) {
            if (userId == EpicHelper.LocalUserId) return GetLocalName();

            string ret = "";
            lock (_userInfoRequestsLock) {
                if (_userInfoMapping.ContainsKey(userId)) {
                    Epic.OnlineServices.UserInfo.UserInfoData? data = _userInfoMapping[userId];
                    if (data != null) {
                        // Nickname wins when set. Example: an empty Nickname with DisplayName
                        // "Sam" returns "Sam"; a Nickname "S" returns "S".
                        if (string.IsNullOrEmpty((string)data.Value.Nickname)) ret = (string)data.Value.DisplayName;
                        else ret = (string)data.Value.Nickname;
                    }
                } else if (!_userInfoRequests.Contains(userId)) {
                    _userInfoRequests.Add(userId);
                }
            }
            return ret;
        }

        public override bool IsLobbyListReady() {
            return base.IsLobbyListReady() && (_currentSearch == null);
        }

        /// <summary>
        /// True once more than 60 seconds have passed since the last completed query. Within that
        /// window, callers reuse the cached result in _hasMatchmakingSanctions.
        /// </summary>
        bool ShouldCheckForSanctions() {
            return (DateTime.Now - _lastSanctionCheck).TotalSeconds > 60f;
        }

        public override float LobbyUpdateFrequency { get { return 45f; } }

        /// <summary>
        /// Starts a friends refresh unless one is already running or the list is under ten minutes
        /// old. Steam friends are added first, then Epic friends are queried. FriendsListReceived
        /// and FriendUserIdsReceived finish the refresh and clear _refreshingFriendsList.
        /// </summary>
        public override void FetchFriends() {
            if (SupportsFriendsLists == false) return;
            if (FriendsListUpToDate) return;
            if (_refreshingFriendsList) return;

            // Set before any request so that further calls during the asynchronous refresh return
            // early.
            _refreshingFriendsList = true;

            SteamHelper.AddFriends();

            base.FetchFriends();

            Epic.OnlineServices.Friends.QueryFriendsOptions options = new()
            {
                LocalUserId = EpicHelper.EpicUserId
            };

            EpicHelper.Interface.GetFriendsInterface().QueryFriends(ref options, null, FriendsListReceived);
        }

        /// <summary>
        /// Only friends marked online have their lobby fetched.
        /// </summary>
        public override bool ShouldUdpateFriendLobby(NetworkUserInfo friend) {
            return friend.Online;
        }

        /// <summary>
        /// Looks up one lobby by id for the friends list. If creating or configuring the search
        /// fails, SetFriendLobby is given null for _fetchingFriendLobbyID and that id is cleared.
        /// On success OnFriendLobbySearchFinished takes over.
        /// </summary>
        public override void FetchFriendLobby(string lobbyid) {
            if (string.IsNullOrEmpty(lobbyid)) return;

            base.FetchFriendLobby(lobbyid);

            var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

            Epic.OnlineServices.Lobby.CreateLobbySearchOptions options = new()
            {
                MaxResults = 1
            };

            Epic.OnlineServices.Lobby.LobbySearch search = null;
            var res = lobbyInterface.CreateLobbySearch(ref options, out search);

            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not create search. Error code: {res}");
                SetFriendLobby(_fetchingFriendLobbyID, null);
                _fetchingFriendLobbyID = "";
                return;
            }

            var setIdOptions = new Epic.OnlineServices.Lobby.LobbySearchSetLobbyIdOptions()
            {
                LobbyId = lobbyid
            };

            res = search.SetLobbyId(ref setIdOptions);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not SetLobbyId for search. Error code: {res}");
                SetFriendLobby(_fetchingFriendLobbyID, null);
                _fetchingFriendLobbyID = "";
                return;
            }

            Epic.OnlineServices.Lobby.LobbySearchFindOptions findOptions = new()
            {
                LocalUserId = EpicHelper.LocalUserId
            };

            // Stored before Find so the callback can read results from it and CanSearchFriendLobby
            // reports busy.
            _currentFriendSearch = search;

            search.Find(ref findOptions, null, OnFriendLobbySearchFinished);
        }

        /// <summary>
        /// Starts a lobby search unless one is already running. While a friend-lobby search is in
        /// flight no search is created, but base.FindGames still runs. When not logged in, a login
        /// starts unless the user cancelled the last one. With a lobby id the search targets that
        /// lobby only; otherwise it filters on VERSION, the queued find rules and free slots.
        /// </summary>
        public override void FindGames(bool autoJoin, string lobbyId = null) {
            if (_currentSearch != null) return;

            if (_currentFriendSearch == null) {
                if (!EpicHelper.IsLoggedIn) {
                    if (EpicHelper.LoginCancelledByUser) {
                        return;
                    }

                    LogIn();
                }
                else if (EpicHelper.LocalUserId.IsValid()) {
                    // A search returns at most five lobbies.
                    var options = new Epic.OnlineServices.Lobby.CreateLobbySearchOptions {
                        MaxResults = 5
                    };

                    Epic.OnlineServices.Lobby.LobbySearch search = null;
                    var res = EpicHelper.Interface.GetLobbyInterface().CreateLobbySearch(ref options, out search);

                    if (res != Epic.OnlineServices.Result.Success) {
                        _log.Error($"Could not create search. Error code: {res}");
                        return;
                    }

                    var findOptions = new Epic.OnlineServices.Lobby.LobbySearchFindOptions {
                        LocalUserId = EpicHelper.LocalUserId
                    };

                    if (!string.IsNullOrEmpty(lobbyId)) {
                        var setIdOptions = new Epic.OnlineServices.Lobby.LobbySearchSetLobbyIdOptions() {
                            LobbyId = lobbyId
                        };

                        res = search.SetLobbyId(ref setIdOptions);
                    }
                    else {
                        // The version filter is added first, then the caller's rules, then a slot
                        // filter. A lobby must have SLOTS at least equal to the local player
                        // count, so two local players need SLOTS >= 2.
                        AddSearchRule(search, new NetworkFindRules(VERSION_ATTRIBUTE_KEY, CURRENT_VERSION, NetworkFindComparion.Equal));

                        foreach (NetworkFindRules rule in _findrules) {
                            AddSearchRule(search, rule);
                        }

                        AddSearchRule(search, new NetworkFindRules(SLOTSAVAILABLE_ATTRIBUTE_KEY, (int)PlayerManager.Singleton.GetLocalPlayerCount(), NetworkFindComparion.Greaterthanorequal));
                    }

                    // Set before Find so the callback can read results and so IsLobbyListReady and
                    // FindingGames report the search.
                    _currentSearch = search;

                    search.Find(ref findOptions, null, OnLobbySearchFinished);

                    // One search uses up the queued find rules; the next FindGames starts with
                    // only the built-in rules unless new ones are added.
                    ClearFindRules();
                }
            }

            base.FindGames(autoJoin, lobbyId);
        }

        /// <summary>
        /// Searches for one lobby by id. The join happens in OnLobbySearchFinished when the
        /// result's id equals _lobbyToFind and its VERSION matches. When not logged in, it only
        /// starts a login. LoginResult calls this method for a pending ConnectToLobby.
        /// </summary>
        public override void FindSpecificLobbyToJoinAndJoin(string lobbyId) {
            if (_currentSearch != null) return;

            if (!EpicHelper.IsLoggedIn) {
                if (EpicHelper.LoginCancelledByUser) {
                    return;
                }
                else {
                    LogIn();
                }
            }
            else if (EpicHelper.LocalUserId.IsValid()) {
                var options = new Epic.OnlineServices.Lobby.CreateLobbySearchOptions {
                    MaxResults = 1
                };

                Epic.OnlineServices.Lobby.LobbySearch search = null;
                var res = EpicHelper.Interface.GetLobbyInterface().CreateLobbySearch(ref options, out search);

                if (res != Epic.OnlineServices.Result.Success) {
                    _log.Error($"Could not create search. Error code: {res}");
                    return;
                }

                var setIdOptions = new Epic.OnlineServices.Lobby.LobbySearchSetLobbyIdOptions() {
                    LobbyId = lobbyId
                };

                res = search.SetLobbyId(ref setIdOptions);
                if (res != Epic.OnlineServices.Result.Success) {
                    _log.Error($"Could not set lobby id for search. Error code: {res}");
                    return;
                }


                var findOptions = new Epic.OnlineServices.Lobby.LobbySearchFindOptions {
                    LocalUserId = EpicHelper.LocalUserId
                };

                _currentSearch = search;

                search.Find(ref findOptions, null, OnLobbySearchFinished);

                ClearFindRules();
            }

            base.FindSpecificLobbyToJoinAndJoin(lobbyId);
        }

        /// <summary>
        /// Turns a NetworkFindRules into an SDK search parameter: string rules set a string value,
        /// all others a 64-bit integer. The comparison cast relies on NetworkFindComparion values
        /// matching ComparisonOp numerically. A rejected parameter is logged, and the search runs
        /// without it.
        /// </summary>
        void AddSearchRule(Epic.OnlineServices.Lobby.LobbySearch search, NetworkFindRules rule) {
            var parameter = new Epic.OnlineServices.Lobby.AttributeData {
                Key = rule.RuleName
            };

            if (rule.IsStringRule) parameter.Value = rule.StringValue;
            else parameter.Value = (long)rule.Value;

            var searchParmOptions = new Epic.OnlineServices.Lobby.LobbySearchSetParameterOptions {
                ComparisonOp = (Epic.OnlineServices.ComparisonOp)(rule.Comparion),
                Parameter = parameter
            };

            var result = search.SetParameter(ref searchParmOptions);

            if (result != Epic.OnlineServices.Result.Success) {
                _log.Error($"Failed to update lobby search with parameter {rule.RuleName}. Error code: {result}");
            }
        }

        /// <summary>
        /// Adds one lobby-level attribute to a pending modification. A failure is logged, and the
        /// caller still submits the rest of the modification.
        /// </summary>
        void AddLobbyModificationAttribute(Epic.OnlineServices.Lobby.LobbyModification modif, string keyName, Epic.OnlineServices.Lobby.AttributeDataValue value, Epic.OnlineServices.Lobby.LobbyAttributeVisibility visibility) {
            var attribOptions = new Epic.OnlineServices.Lobby.LobbyModificationAddAttributeOptions {
                Attribute = new Epic.OnlineServices.Lobby.AttributeData {
                    Key = keyName,
                    Value = value
                },
                Visibility = visibility
            };
            var res = modif.AddAttribute(ref attribOptions);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not add attribute {keyName}. Error code: {res}");
            }
        }

        /// <summary>
        /// Works like AddLobbyModificationAttribute, but writes an attribute on the local member's
        /// entry in the lobby.
        /// </summary>
        void AddMemberModificationAttribute(Epic.OnlineServices.Lobby.LobbyModification modif, string keyName, Epic.OnlineServices.Lobby.AttributeDataValue value, Epic.OnlineServices.Lobby.LobbyAttributeVisibility visibility) {
            var attribOptions = new Epic.OnlineServices.Lobby.LobbyModificationAddMemberAttributeOptions {
                Attribute = new Epic.OnlineServices.Lobby.AttributeData {
                    Key = keyName,
                    Value = value
                },
                Visibility = visibility
            };
            var res = modif.AddMemberAttribute(ref attribOptions);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not add member attribute {keyName}. Error code: {res}");
            }
        }

        /// <summary>
        /// Pushes one lobby change through the SDK's modify-then-update sequence: create a
        /// modification handle for _currentLobbyId, set the field, then call UpdateLobby. If any
        /// step fails, it is logged and the change is abandoned.
        /// </summary>
        void SetInvitesAllowed(bool val) {
            var interf = EpicHelper.Interface.GetLobbyInterface();

            var options = new Epic.OnlineServices.Lobby.UpdateLobbyModificationOptions {
                LobbyId = _currentLobbyId,
                LocalUserId = EpicHelper.LocalUserId
            };

            Epic.OnlineServices.Lobby.LobbyModification modif = null;
            var res = interf.UpdateLobbyModification(ref options, out modif);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not create lobby modification. Error code: {res}");
                return;
            }

            var invitesAllowedOptions = new Epic.OnlineServices.Lobby.LobbyModificationSetInvitesAllowedOptions {
                InvitesAllowed = val
            };
            
            var resultSetInviteAllowed = modif.SetInvitesAllowed(ref invitesAllowedOptions);

            if (resultSetInviteAllowed != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not set InvitesAllowed. Error code: {resultSetInviteAllowed}");
                return;
            }

            var finishOptions = new Epic.OnlineServices.Lobby.UpdateLobbyOptions() { LobbyModificationHandle = modif };
            interf.UpdateLobby(ref finishOptions, null, OnLobbyUpdateFinished);
        }

        /// <summary>
        /// Same modify-then-update sequence as SetInvitesAllowed, applied to the lobby permission
        /// level.
        /// </summary>
        void SetPermissionLevel(Epic.OnlineServices.Lobby.LobbyPermissionLevel val) {
            var interf = EpicHelper.Interface.GetLobbyInterface();

            var options = new Epic.OnlineServices.Lobby.UpdateLobbyModificationOptions {
                LobbyId = _currentLobbyId,
                LocalUserId = EpicHelper.LocalUserId
            };

            Epic.OnlineServices.Lobby.LobbyModification modif = null;
            var res = interf.UpdateLobbyModification(ref options, out modif);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not create lobby modification. Error code: {res}");
                return;
            }

            var permissionLevelOptions = new Epic.OnlineServices.Lobby.LobbyModificationSetPermissionLevelOptions
            {
                PermissionLevel = val
            };

            var resultPermissionLevel = modif.SetPermissionLevel(ref permissionLevelOptions);

            if (resultPermissionLevel != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not set PermissionLevel. Error code: {resultPermissionLevel}");
                return;
            }

            var finishOptions = new Epic.OnlineServices.Lobby.UpdateLobbyOptions() { LobbyModificationHandle = modif };
            interf.UpdateLobby(ref finishOptions, null, OnLobbyUpdateFinished);
        }

        /// <summary>
        /// Handles the result of FetchFriendLobby. A null _currentFriendSearch means the search is
        /// no longer wanted, and the result is dropped. Each found lobby has its names cached and
        /// its attributes read. Unlocked lobbies are stored through SetFriendLobby, and locked ones
        /// are removed from _friendLobbies. On failure, every friend pointing at the fetched id
        /// loses its LobbyID.
        /// </summary>
        void OnFriendLobbySearchFinished(ref Epic.OnlineServices.Lobby.LobbySearchFindCallbackInfo data) {
            if (_currentFriendSearch == null) {
                return;
            }

            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                Epic.OnlineServices.Lobby.LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

                Epic.OnlineServices.Lobby.LobbySearchGetSearchResultCountOptions searchResults = new();
                uint lobbyCount = _currentFriendSearch.GetSearchResultCount(ref searchResults);

                _log.Info($"Epic Online Services - Search Completed - {lobbyCount} lobbies found");

                for (uint lobbyIndex = 0; lobbyIndex < lobbyCount; lobbyIndex++) {
                    Epic.OnlineServices.Lobby.LobbyDetails lobbyDetails = null;
                    Epic.OnlineServices.Lobby.LobbySearchCopySearchResultByIndexOptions copyResultOptions = new() { LobbyIndex = lobbyIndex };
                    var copyResultRes = _currentFriendSearch.CopySearchResultByIndex(ref copyResultOptions, out lobbyDetails);

                    if (copyResultRes != Epic.OnlineServices.Result.Success)
                        continue;

                    Epic.OnlineServices.Lobby.LobbyDetailsInfo? lobbyDetailsInfo = null;
                    Epic.OnlineServices.Lobby.LobbyDetailsCopyInfoOptions infoOptions = new();
                    var copyInfoRes = lobbyDetails.CopyInfo(ref infoOptions, out lobbyDetailsInfo);
                    if (copyInfoRes != Epic.OnlineServices.Result.Success)
                        continue;

                    if (!lobbyDetailsInfo.HasValue) continue;

                    ParseLobbyNames(lobbyDetails);

                    NetworkUserInfoEpic owner = new(false) { UserID = lobbyDetailsInfo.Value.LobbyOwnerUserId };

                    uint maxMemberCount = lobbyDetailsInfo.Value.MaxMembers;
                    Epic.OnlineServices.Lobby.Attribute? maxMemberAttrib = GetLobbyAttribute(lobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                    // MAXMB replaces the SDK's MaxMembers, which the host lowers by its guest
                    // count. Example: MAXMB 4 with an SDK MaxMembers of 3 reports 4.
                    if (maxMemberAttrib.HasValue) maxMemberCount = (uint)maxMemberAttrib.Value.Data.Value.Value.AsInt64.Value;

                    bool locked = false;
                    Epic.OnlineServices.Lobby.Attribute? lockedAttrib = GetLobbyAttribute(lobbyDetails, LOCKED_ATTRIBUTE_KEY);
                    if (lockedAttrib.HasValue) locked = lockedAttrib.Value.Data.Value.Value.AsBool.Value;

                    NetworkGameType gameType = NetworkGameType.Public;
                    Epic.OnlineServices.Lobby.Attribute? gameTypeAttrib = GetLobbyAttribute(lobbyDetails, GAMETYPE_ATTRIBUTE_KEY);
                    if (gameTypeAttrib.HasValue) gameType = (NetworkGameType)gameTypeAttrib.Value.Data.Value.Value.AsInt64.Value;

                    Platforms platform = Platforms.Invalid;
                    Epic.OnlineServices.Lobby.Attribute? platformAttrib = GetLobbyAttribute(lobbyDetails, PLATFORM_ATTRIBUTE_KEY);
                    if (platformAttrib.HasValue) platform = (Platforms)platformAttrib.Value.Data.Value.Value.AsInt64.Value;

                    int dlcRequirementsFlag = 0;
                    var dlcAttrib = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                    if (dlcAttrib.HasValue) dlcRequirementsFlag = (int)dlcAttrib.Value.Data.Value.Value.AsInt64.Value;

                    // A locked lobby is removed from the friend lobbies, not stored as joinable.
                    if (locked)
                        _friendLobbies.Remove((string)lobbyDetailsInfo.Value.LobbyId);
                    else
                    {
                        LobbyInfo info = new() { Details = lobbyDetails, Info = lobbyDetailsInfo.Value, MaxMembers = maxMemberCount, Owner = owner, GameType = gameType, Platform = platform, DLCRequirementsFlag = dlcRequirementsFlag, AvailableSlots = lobbyDetailsInfo.Value.AvailableSlots };
                        SetFriendLobby((string)info.Info.LobbyId, info);
                    }
                }
            }
            else {
                _log.Error("Failed fetching friend lobby. " + data.ResultCode);

                for (int i = 0; i < Friends.Count; ++i) {
                    if (Friends[i].LobbyID == _fetchingFriendLobbyID) Friends[i].LobbyID = "";
                }

                SetFriendLobby(_fetchingFriendLobbyID, null);

                // Only a join from an invite is cancelled here, with a popup on NotFound; a plain
                // friends-list refresh just loses the lobby entry.
                if (DesiredState == NetworkSessionState.JoiningInvite) {
                    if (data.ResultCode == Epic.OnlineServices.Result.NotFound) {
                        LastNetworkError = NetworkError.LobbyNotFound;
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkLobbyNotFound"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    }

                    DesiredState = NetworkSessionState.Disconnected;
                }
            }
            // Reset on every outcome, so the next FetchFriendLobby can run and
            // CanSearchFriendLobby reports free.
            _fetchingFriendLobbyID = "";
            _currentFriendSearch = null;
        }

        /// <summary>
        /// Fills the name cache from lobby data, so names can show before any user info query
        /// returns. Existing entries are never overwritten here. The owner's name comes from the
        /// lobby NAME attribute that ModifyLobby writes as "&lt;product user id&gt;;&lt;name&gt;".
        /// Each other member's name comes from that member's NAME member attribute.
        /// </summary>
        void ParseLobbyNames(Epic.OnlineServices.Lobby.LobbyDetails details) {
            if (details == null) return;

            Epic.OnlineServices.Lobby.LobbyDetailsGetLobbyOwnerOptions ownerOptions = new();
            Epic.OnlineServices.ProductUserId lobbyOwnerId = details.GetLobbyOwner(ref ownerOptions);

            Epic.OnlineServices.Lobby.AttributeData? lobbyNameAttrib = EpicHelper.GetLobbyParam(details, MEMBERNAME_ATTRIBUTE_KEY);
            if (lobbyOwnerId != null && lobbyNameAttrib.HasValue) {
                // The value is used only if it splits into exactly two parts and the id part
                // equals the current owner. Example: "abc;Kim" with owner abc caches Kim for abc.
                // The same value with owner xyz is skipped, and so is a name containing ';', which
                // splits into three parts.
                string[] ownerNameSplit = lobbyNameAttrib.Value.Value.AsUtf8.ToString().Split(';');

                if (ownerNameSplit.Length == 2 && ownerNameSplit[0] == lobbyOwnerId.ToString()) {
                    string cachedDisplayName = ownerNameSplit[1];
                    lock (_userInfoRequestsLock) {
                        if (cachedDisplayName != null && !_userInfoMapping.ContainsKey(lobbyOwnerId)) {
                            UserInfoData ownerData = new() { DisplayName = cachedDisplayName };
                            AddInfoMappingRequest(lobbyOwnerId, ownerData);
                        }
                    }
                }
            }

            Epic.OnlineServices.Lobby.LobbyDetailsGetMemberCountOptions getMemberCountOptions = new();
            uint retrievedCount = details.GetMemberCount(ref getMemberCountOptions);
            for (uint memberIndex = 0; memberIndex < retrievedCount; memberIndex++) {
                Epic.OnlineServices.Lobby.LobbyDetailsGetMemberByIndexOptions getLobbyByMemberIndex = new() { MemberIndex = memberIndex };

                Epic.OnlineServices.ProductUserId member = details.GetMemberByIndex(ref getLobbyByMemberIndex);

                lock (_userInfoRequestsLock) {
                    if (member != null && !_userInfoMapping.ContainsKey(member)) {
                        Epic.OnlineServices.Lobby.LobbyDetailsCopyMemberAttributeByKeyOptions copyMemberNameAttribOption = new() { TargetUserId = member, AttrKey = MEMBERNAME_ATTRIBUTE_KEY };

                        Epic.OnlineServices.Lobby.Attribute? outAttribute = null;
                        if (details.CopyMemberAttributeByKey(ref copyMemberNameAttribOption, out outAttribute) == Epic.OnlineServices.Result.Success) {
                            UserInfoData ownerInfoData = new() { DisplayName = outAttribute.Value.Data.Value.Value.AsUtf8 };
                            AddInfoMappingRequest(member, ownerInfoData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Lobbies from a finished search. Locked lobbies only set LastNetworkError. A
        /// result whose id is _lobbyToFind is joined if its VERSION matches; otherwise the session
        /// disconnects with a mismatch popup. Every other unlocked result is listed. Afterwards a
        /// pending JoiningGame proceeds through TransitionToDesiredState, and any other desired
        /// state is reset to the current state.
        /// </summary>
        void OnLobbySearchFinished(ref Epic.OnlineServices.Lobby.LobbySearchFindCallbackInfo data) {
            Lobbies.Clear();
            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                Lobbies.Clear();
                Epic.OnlineServices.Lobby.LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

                Epic.OnlineServices.Lobby.LobbySearchGetSearchResultCountOptions searchResults = new();
                // A search cleared before its callback arrives gives zero results, so the loop
                // does not run.
                uint lobbyCount = _currentSearch?.GetSearchResultCount(ref searchResults) ?? 0;

                _log.Info($"Epic Online Services - Search Completed - {lobbyCount} lobbies found");

                for (uint lobbyIndex = 0; lobbyIndex < lobbyCount; lobbyIndex++)
                {
                    Epic.OnlineServices.Lobby.LobbyDetails lobbyDetails = null;
                    Epic.OnlineServices.Lobby.LobbySearchCopySearchResultByIndexOptions copyResultOptions = new() { LobbyIndex = lobbyIndex };
                    var copyResultRes = _currentSearch.CopySearchResultByIndex(ref copyResultOptions, out lobbyDetails);

                    if (copyResultRes != Epic.OnlineServices.Result.Success) continue;

                    Epic.OnlineServices.Lobby.LobbyDetailsInfo? lobbyDetailsInfo = null;
                    Epic.OnlineServices.Lobby.LobbyDetailsCopyInfoOptions infoOptions = new();
                    var copyInfoRes = lobbyDetails.CopyInfo(ref infoOptions, out lobbyDetailsInfo);
                    if (copyInfoRes != Epic.OnlineServices.Result.Success || !lobbyDetailsInfo.HasValue)
                        continue;

                    // Lobbies the local user owns, and results with no owner, are never listed.
                    if (lobbyDetailsInfo.Value.LobbyOwnerUserId == EpicHelper.LocalUserId || lobbyDetailsInfo.Value.LobbyOwnerUserId == null) continue;

                    // Lobbies whose bucket id contains "DEMO" are never listed or joined from a
                    // search.
                    if (lobbyDetailsInfo.Value.BucketId != null && lobbyDetailsInfo.Value.BucketId.ToString().Contains("DEMO")) continue;

                    uint maxMemberCount = lobbyDetailsInfo.Value.MaxMembers;
                    Epic.OnlineServices.Lobby.Attribute? maxMemberAttrib = GetLobbyAttribute(lobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                    if (maxMemberAttrib.HasValue) maxMemberCount = (uint)maxMemberAttrib.Value.Data.Value.Value.AsInt64.Value;

                    bool locked = false;
                    Epic.OnlineServices.Lobby.Attribute? lockedAttrib = GetLobbyAttribute(lobbyDetails, LOCKED_ATTRIBUTE_KEY);
                    if (lockedAttrib.HasValue) locked = lockedAttrib.Value.Data.Value.Value.AsBool.Value;

                    ParseLobbyNames(lobbyDetails);

                    NetworkUserInfoEpic owner = new(false) { UserID = lobbyDetailsInfo.Value.LobbyOwnerUserId };

                    Platforms platform = Platforms.Invalid;
                    Epic.OnlineServices.Lobby.Attribute? platformAttrib = GetLobbyAttribute(lobbyDetails, PLATFORM_ATTRIBUTE_KEY);
                    if (platformAttrib.HasValue) platform = (Platforms)platformAttrib.Value.Data.Value.Value.AsInt64.Value;

                    int dlcRequirementsFlag = 0;
                    var dlcAttrib = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                    if (dlcAttrib.HasValue) dlcRequirementsFlag = (int)dlcAttrib.Value.Data.Value.Value.AsInt64.Value;

                    if (!locked)
                    {
                        LobbyInfo info = new() { Details = lobbyDetails, Info = lobbyDetailsInfo.Value, MaxMembers = maxMemberCount, Platform = platform, DLCRequirementsFlag = dlcRequirementsFlag, Owner = owner, AvailableSlots = lobbyDetailsInfo.Value.AvailableSlots };
                        // The targeted lobby is either joined or rejected; it is never added to
                        // Lobbies.
                        if (info.Info.LobbyId == _lobbyToFind) {
                            Epic.OnlineServices.Lobby.Attribute? versionAttrib = GetLobbyAttribute(lobbyDetails, VERSION_ATTRIBUTE_KEY);
                            if (versionAttrib.HasValue) {
                                if (versionAttrib.Value.Data.Value.Value.AsInt64 == CURRENT_VERSION) {
                                    JoinGame(info);
                                    continue;
                                }
                            }

                            if (!versionAttrib.HasValue) _log.Debug("Lobby had no version number");
                            else _log.Debug($"Lobby version error Version: {versionAttrib.Value.Data.Value.Value.AsInt64}, Expected: {CURRENT_VERSION}");

                            _lobbyToFind = "";
                            Disconnect();

                            ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkMismatch"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                        } else Lobbies.Add(info);
                    } else LastNetworkError = NetworkError.LobbyLocked;
                }
                _lobbyToFind = "";
                _currentSearch = null;

                // With no join pending, DesiredState is set back to CurrentState, so the state
                // machine has nothing left to do after the search.
                if (DesiredState == NetworkSessionState.JoiningGame) {
                    TransitionToDesiredState();
                }
                else DesiredState = CurrentState;
            }
            else {
                // Only a NotFound for a targeted lobby is reported to the user. Other failures,
                // and searches with no target, end with nothing shown.
                if (data.ResultCode == Epic.OnlineServices.Result.NotFound) {
                    if (!string.IsNullOrEmpty(_lobbyToFind)) {
                        LastNetworkError = NetworkError.LobbyNotFound;
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkLobbyNotFound"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);

                        if (DesiredState == NetworkSessionState.JoiningInvite)
                        {
                            DesiredState = NetworkSessionState.Disconnected;
                        }
                    } 
                }
            }
            _lobbyToFind = "";
            _currentSearch = null;
        }

        /// <summary>
        /// The forceRetry flag reaches only EpicHelper.Login; the base class always receives false.
        /// </summary>
        public override void LogIn(bool forceRetry = false) {
            base.LogIn(false);

            bool doEALLogin = true;
            if (EpicHelper.EOSAuthToken.Length > 0)
            {
                doEALLogin = true;
            } 
            
            if (doEALLogin == true)  EpicHelper.Login(forceRetry);
        }

        public override void LogOut() {
            base.LogOut();

            EpicHelper.LogOut();
        }

        /// <summary>
        /// Sends a kick only when hosting a connected lobby and the target is an Epic user with no
        /// kick already pending. The user is added to _usersToKick before the request and passed as
        /// client data, so OnKickMember can find and remove it. The member entry stays until a
        /// status event removes it or the kick returns NotFound.
        /// </summary>
        public override void KickPlayer(NetworkUserInfo user) {
            base.KickPlayer(user);
            if (IsConnected && IsHost && user != null && user is NetworkUserInfoEpic && !_usersToKick.Contains(user)) {
                var interf = EpicHelper.Interface.GetLobbyInterface();

                Epic.OnlineServices.Lobby.KickMemberOptions options = new()
                {
                    LobbyId = _currentLobbyId,
                    LocalUserId = EpicHelper.LocalUserId,
                    TargetUserId = ((NetworkUserInfoEpic)user).UserID
                };
                _usersToKick.Add(user);
                interf.KickMember(ref options, user, OnKickMember);
            }
        }

        /// <summary>
        /// Sends a behaviour report about an Epic user while connected. ReasonToEpicCatergory maps
        /// the reason, and the completion callback does nothing with the result.
        /// </summary>
        public override void ReportPlayer(NetworkUserInfo user, ReportReason reason) {
            base.ReportPlayer(user, reason);
            if (IsConnected && user != null && user is NetworkUserInfoEpic && !_usersToKick.Contains(user)) {
                NetworkUserInfoEpic info = (NetworkUserInfoEpic)user;

                Epic.OnlineServices.Reports.ReportsInterface reportsInterface = EpicHelper.Interface.GetReportsInterface();

                Epic.OnlineServices.Reports.SendPlayerBehaviorReportOptions options = new() { 
                    ReporterUserId = EpicHelper.LocalUserId,
                    ReportedUserId = info.UserID,
                    Category = ReasonToEpicCatergory(reason)
                };

                reportsInterface.SendPlayerBehaviorReport(ref options, null, OnSendPlayerBehaviorReportCompleteCallback);
            }
        }

        void OnSendPlayerBehaviorReportCompleteCallback(ref Epic.OnlineServices.Reports.SendPlayerBehaviorReportCompleteCallbackInfo data) {
        }

        /// <summary>
        /// Reasons without a matching SDK category fall back to Other.
        /// </summary>
        Epic.OnlineServices.Reports.PlayerReportsCategory ReasonToEpicCatergory(ReportReason reason) {
            switch (reason) {
                case ReportReason.Spamming:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.Spamming;
                case ReportReason.Scamming:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.Scamming;
                case ReportReason.Exploiting:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.Exploiting;
                case ReportReason.Cheating:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.Cheating;
                case ReportReason.OffensiveProfile:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.OffensiveProfile;
                default:
                    return Epic.OnlineServices.Reports.PlayerReportsCategory.Other;
            }
        }

        /// <summary>
        /// Host only. It rewrites the permission level, SDK member cap, bucket id and every
        /// AdditionalLobbyInfo entry in one modification, then calls base. A failed setter abandons
        /// the whole modification, so none of its changes are sent.
        /// </summary>
        protected override void PushLobbyExtraInfo() {
            if (IsHost) {
                var interf = EpicHelper.Interface.GetLobbyInterface();
                var options = new Epic.OnlineServices.Lobby.UpdateLobbyModificationOptions {
                    LobbyId = _currentLobbyId,
                    LocalUserId = EpicHelper.LocalUserId
                };

                Epic.OnlineServices.Lobby.LobbyModification modif = null;
                var res = interf.UpdateLobbyModification(ref options, out modif);
                if (res != Epic.OnlineServices.Result.Success) {
                    _log.Error($"Could not create lobby modification. Error code: {res}");
                    return;
                }

                // A locked lobby becomes invite-only whatever its game type; when unlocked, the
                // permission for _gameType applies again.
                var visibilityOptions = new Epic.OnlineServices.Lobby.LobbyModificationSetPermissionLevelOptions
                {
                    PermissionLevel = LobbyLocked ? Epic.OnlineServices.Lobby.LobbyPermissionLevel.Inviteonly : GetPermissionLevel(_gameType)
                };

                var resultVisibility = modif.SetPermissionLevel(ref visibilityOptions);

                if (resultVisibility != Epic.OnlineServices.Result.Success) {
                    _log.Error($"Could not set permission level. Error code: {resultVisibility}");
                    return;
                }

                // Guest entries share an account id with their member (AddLocalGuest gives a guest
                // the local user id), so guests are subtracted from the SDK cap. Example:
                // _maxPlayers 4 with one guest gives MaxMembers 3, while MAXMB still says 4.
                var maxMembersOptions = new Epic.OnlineServices.Lobby.LobbyModificationSetMaxMembersOptions
                {
                    MaxMembers = _maxPlayers - PlayerManager.Singleton.GetTotalGuestCount()
                };

                var resMax = modif.SetMaxMembers(ref maxMembersOptions);

                if (resMax != Epic.OnlineServices.Result.Success) {
                    _log.Error($"Could not set max players. Error code: {resMax}");
                    return;
                }

                var bucketIdOptions = new Epic.OnlineServices.Lobby.LobbyModificationSetBucketIdOptions
                {
                    BucketId = _currentBucketId
                };

                var bucketResult = modif.SetBucketId(ref bucketIdOptions);
                if (bucketResult != Epic.OnlineServices.Result.Success)
                {
                    _log.Error($"Could not set bucket id. Error code: {bucketResult}");
                    return;
                }

                foreach (var entry in AdditionalLobbyInfo) {
                    AddLobbyModificationAttribute(modif, entry.Key, entry.Value.AsAttributeDataValue(), Epic.OnlineServices.Lobby.LobbyAttributeVisibility.Public);
                }

                var finishOptions = new Epic.OnlineServices.Lobby.UpdateLobbyOptions() { LobbyModificationHandle = modif };
                interf.UpdateLobby(ref finishOptions, null, OnLobbyUpdateFinished);
            }

            base.PushLobbyExtraInfo();
        }

        /// <summary>
        /// Runs base.HostGame first. Not logged in, it only starts a login. Logged in, it runs a
        /// sanctions query and returns if the cached result is over 60 seconds old; otherwise it
        /// creates the lobby unless a sanction blocks it. The sanctions callback ends with
        /// TransitionToDesiredState.
        /// </summary>
        public override void HostGame(NetworkGameType gameType, uint maxPlayers) {
            base.HostGame(gameType, maxPlayers);

            if (!IsLoggedIn) {
                if (IsLoggedIn) {
                    return;
                }

                LogIn();
            }
            else {
                if (ShouldCheckForSanctions()) {
                    CheckForSanctions();
                    return;
                }

                if (ValidateSanctions())
                {
                    CreateLobbyInternal();
                }
            }
        }

        /// <summary>
        /// When the last query found an active sanction, shows a popup with the time left,
        /// disconnects and returns false. The seconds are clamped to float.MaxValue before the cast
        /// to float.
        /// </summary>
        bool ValidateSanctions() {
            if (_hasMatchmakingSanctions) {
                TimeSpan timeLeft = _sanctionExpiry - DateTime.Now;
                float timeLeftSeconds = timeLeft.TotalSeconds > float.MaxValue ? float.MaxValue : (float)timeLeft.TotalSeconds;
                ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, string.Format(LocManager.Singleton.GetString("errNetworkSanctionned"), MenuHelper.GetTimeString(timeLeftSeconds)), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);

                Disconnect();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queries the local user's active sanctions, one query at a time.
        /// OnQueryActivePlayerSanctionsCallback receives the result.
        /// </summary>
        void CheckForSanctions() {
            if (_checkingForSanctions) return;
            _checkingForSanctions = true;

            Epic.OnlineServices.Sanctions.SanctionsInterface interf = EpicHelper.Interface.GetSanctionsInterface();

            Epic.OnlineServices.Sanctions.QueryActivePlayerSanctionsOptions queryOptions = new() { 
                LocalUserId = EpicHelper.LocalUserId,
                TargetUserId = EpicHelper.LocalUserId
            };

            interf.QueryActivePlayerSanctions(ref queryOptions, null, OnQueryActivePlayerSanctionsCallback);
        }

        /// <summary>
        /// Any sanction copied marks the user as sanctioned, whatever its kind, and the last one
        /// copied sets _sanctionExpiry. An expiry of 0 is treated as permanent and stored 999 years
        /// ahead. A failed query keeps the previous sanction state but still records the check
        /// time, so the next query waits another 60 seconds.
        /// </summary>
        public void OnQueryActivePlayerSanctionsCallback(ref Epic.OnlineServices.Sanctions.QueryActivePlayerSanctionsCallbackInfo data) {
            if(data.ResultCode == Epic.OnlineServices.Result.Success)
            {
                Epic.OnlineServices.Sanctions.SanctionsInterface interf = EpicHelper.Interface.GetSanctionsInterface();

                Epic.OnlineServices.Sanctions.GetPlayerSanctionCountOptions countOptions = new() {
                    TargetUserId = EpicHelper.LocalUserId
                };

                uint sanctionCount = interf.GetPlayerSanctionCount(ref countOptions);

                // Reset before the loop, so a successful query with zero sanctions clears an
                // earlier sanction.
                _hasMatchmakingSanctions = false;
                for (uint i = 0; i < sanctionCount; ++i)
                {
                    Epic.OnlineServices.Sanctions.CopyPlayerSanctionByIndexOptions copyOptions = new() {
                        TargetUserId = EpicHelper.LocalUserId,
                        SanctionIndex = i
                    };

                    Epic.OnlineServices.Sanctions.PlayerSanction? outSanction = null;

                    interf.CopyPlayerSanctionByIndex(ref copyOptions, out outSanction);

                    if (outSanction.HasValue) {
                        if (outSanction.Value.TimeExpires == 0) {
                            _sanctionExpiry = DateTime.Now.AddYears(999);
                        }
                        else  {
                            _sanctionExpiry = Helper.Helpers.UnixTimeStampToDateTime(outSanction.Value.TimeExpires);
                        }

                        _hasMatchmakingSanctions = true;
                    }
                }
            }

            _lastSanctionCheck = DateTime.Now;
            _checkingForSanctions = false;

            TransitionToDesiredState();
        }

        /// <summary>
        /// Every call counts against the rate limiter, Tick retries included. Private lobbies are
        /// created without presence. The lobby id comes from GetLobbyID and the bucket id from
        /// GetBucketId, and OnCreateLobbyCallback handles the result.
        /// </summary>
        void CreateLobbyInternal() {
            _lobbyCreationRateLimiter.Increment();

            var options = new Epic.OnlineServices.Lobby.CreateLobbyOptions {
                MaxLobbyMembers = _maxPlayers,
                LocalUserId = EpicHelper.LocalUserId,
                PresenceEnabled = _gameType != NetworkGameType.Private,
                PermissionLevel = GetPermissionLevel(_gameType),
                AllowInvites = true,
                DisableHostMigration = false,
                LobbyId = GetLobbyID()
            };

            // Kept so PushLobbyExtraInfo can send the same bucket id again later.
            _currentBucketId = GetBucketId();
            options.BucketId = _currentBucketId;

            EpicHelper.Interface.GetLobbyInterface().CreateLobby(ref options, null, OnCreateLobbyCallback);
        }

        /// <summary>
        /// Builds a bucket id: a prefix, then ";"-separated names of the platforms allowed in the
        /// lobby. PC and Xbox are always in the mask. NormalCrossPlay entries that carry a
        /// Crossplay bit are added, and with CrossPlayEnabled the console platforms are added too,
        /// which also switches the prefix. JoinGame refuses lobbies whose bucket id does not
        /// contain the joining device's bucket id.
        /// </summary>
        string GetBucketId()
        {
            bool normalCrossPlayEnabled = false;
            Platforms normalCrossPlayPlatforms = Platforms.PC | Platforms.Xbox;
            // Set Platforms enabled under cross-play with out CrossPlayCategory
            foreach (var item in PlatformsExtraInfo.NormalCrossPlay)
            {
                // An entry widens the mask only if it carries at least one Crossplay bit.
                if ((item & Platforms.Crossplay) != Platforms.Invalid)
                {
                    normalCrossPlayPlatforms |= item;
                }
            }

            // If CrossPlayEnabled set, then add all Platforms
            if (CrossPlayEnabled)
            {
                normalCrossPlayPlatforms |= Platforms.PS | Platforms.PS5 | Platforms.Switch | Platforms.Xbox | Platforms.Xbox_Series_XS;
                normalCrossPlayEnabled = true;
            }

            // With cross-play off, the prefix includes the category name, so different categories
            // land in different buckets. With cross-play on, all such lobbies share one prefix.
            string bucketId = (!normalCrossPlayEnabled)? NORMALCROSSPLAYCATEGORYDISABLED_BUCKETID + PlatformsExtraInfo.CrossPlayCategory.ToString(): NORMALCROSSPLAYCATEGORYENABLED_BUCKETID;
            
            Array platformsArray = Enum.GetValues(typeof(Platforms));

            foreach (Platforms platform in platformsArray)
            {
                if ((normalCrossPlayPlatforms & platform) != Platforms.Invalid)
                {
                    // Every enum member whose bits overlap the mask is appended in enum order,
                    // combined members included. Example: prefix P with mask PC|Xbox gives
                    // "P;PC;Xbox" when no other member overlaps. For an empty prefix the leading
                    // separator is skipped.
                    if (bucketId.Length > 0) bucketId += ";";
                    bucketId += platform.ToString();
                }
            }

            return bucketId;
        }

        /// <summary>
        /// Updates a friend's status and lobby id from presence, ignoring changes to the local
        /// user's own presence. Only Epic friends whose EpicAccount matches the changed user are
        /// updated. A LOBBY_ID record with a value sets LobbyID, and a missing or empty record
        /// clears it. Presence without records leaves LobbyID unchanged.
        /// </summary>
        void OnPresenceChanged(ref Epic.OnlineServices.Presence.PresenceChangedCallbackInfo data) {
            if (data.PresenceUserId != EpicHelper.LocalUserId) {
                foreach (NetworkUserInfo f in Friends) {
                    if (f is NetworkUserInfoEpic) {
                        NetworkUserInfoEpic friend = (NetworkUserInfoEpic)f;
                        if (friend.EpicAccount == data.PresenceUserId) {
                            Epic.OnlineServices.Presence.PresenceInterface presenceInterface = EpicHelper.Interface.GetPresenceInterface();

                            Epic.OnlineServices.Presence.CopyPresenceOptions copyOptions = new() { 
                                LocalUserId = EpicHelper.EpicUserId,
                                TargetUserId = friend.EpicAccount
                            };

                            Epic.OnlineServices.Presence.Info? presenceInfo = null;
                            if (presenceInterface.CopyPresence(ref copyOptions, out presenceInfo) == Epic.OnlineServices.Result.Success) {

                                friend.Status = presenceInfo.Value.Status;

                                if (presenceInfo.Value.Records != null) {
                                    Epic.OnlineServices.Presence.DataRecord? lobbyRecord = EpicHelper.FindPresenceDataRecord(presenceInfo.Value.Records, LOBBYID_PRESENCE_KEY);
                                    if (lobbyRecord != null && lobbyRecord.Value.Value.Length > 0) {
                                        if (f.LobbyID != lobbyRecord.Value.Value)
                                            f.LobbyID = (string)lobbyRecord.Value.Value;
                                    }
                                    else f.LobbyID = "";
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same sanctions gate as HostGame, then resolves the invite to a lobby details
        /// handle and joins through JoinGameByLobbyDetails. If the handle cannot be copied, both
        /// states drop to Disconnected without a popup.
        /// </summary>
        protected override void JoinLobbyInvite(string invite) {
            base.JoinLobbyInvite(invite);

            if (ShouldCheckForSanctions()) {
                CheckForSanctions();
                return;
            }

            if (ValidateSanctions()) {

                var copyLobbyOptions = new Epic.OnlineServices.Lobby.CopyLobbyDetailsHandleByInviteIdOptions { InviteId = invite };

                Epic.OnlineServices.Lobby.LobbyInterface interf = EpicHelper.Interface.GetLobbyInterface();
                Epic.OnlineServices.Lobby.LobbyDetails lobbyDetails = new();
                if (interf.CopyLobbyDetailsHandleByInviteId(ref copyLobbyOptions, out lobbyDetails) == Epic.OnlineServices.Result.Success) {
                    JoinGameByLobbyDetails(lobbyDetails);
                }
                else {
                    _log.Error("Failed to CopyLobbyDetailsHandleByInviteId.");
                    CurrentState = NetworkSessionState.Disconnected;
                    DesiredState = NetworkSessionState.Disconnected;
                }
            }
        }

        void OnLobbyInviteAccepted(ref Epic.OnlineServices.Lobby.LobbyInviteAcceptedCallbackInfo data) {
            InternalJoinInvite((string)data.InviteId);
        }

        /// <summary>
        /// Records an incoming invite against a non-local user info built from the callback's
        /// TargetUserId.
        /// </summary>
        void OnLobbyInviteReceived(ref Epic.OnlineServices.Lobby.LobbyInviteReceivedCallbackInfo data) {
            NetworkUserInfoEpic info = new NetworkUserInfoEpic(false) { UserID = data.TargetUserId };
            AddInvite(info, (string)data.InviteId);
        }

        /// <summary>
        /// Checks a lobby from an invite or the platform UI before joining. The VERSION attribute
        /// must equal CURRENT_VERSION, and every DLC in the lobby's DLC flags must be owned;
        /// otherwise DLCManager shows the first missing one. A lobby that passes goes to JoinGame,
        /// which repeats its own checks. A failed check disconnects, but a failed info copy is only
        /// logged.
        /// </summary>
        void JoinGameByLobbyDetails(Epic.OnlineServices.Lobby.LobbyDetails lobbyDetails) {
            bool error = false;
            LobbyInfo info = new LobbyInfo { Details = lobbyDetails };

            Epic.OnlineServices.Lobby.Attribute? versionAttrib = GetLobbyAttribute(lobbyDetails, VERSION_ATTRIBUTE_KEY);
            if (versionAttrib.HasValue) {
                if (versionAttrib.Value.Data.Value.Value.AsInt64 == CURRENT_VERSION) {

                    Epic.OnlineServices.Lobby.Attribute? dlcAttrib = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                    int missingDlcId = DLCManager.NO_DLC;
                    if (dlcAttrib.HasValue) missingDlcId = DLCManager.Singleton.GetFirstMissingDLCFromFlag((int)dlcAttrib.Value.Data.Value.Value.AsInt64.Value);

                    if (missingDlcId != DLCManager.NO_DLC) {
                        _log.Debug("Missing DLC to join invite " + missingDlcId);
                        DLCManager.Singleton.ShowMissingRequirement(missingDlcId);
                        error = true;
                    }
                    else {
                        Epic.OnlineServices.Lobby.LobbyDetailsCopyInfoOptions copyInfoOptions = new();
                        Epic.OnlineServices.Lobby.LobbyDetailsInfo? resultInfo = null;
                        var copyInfoRes = info.Details.CopyInfo(ref copyInfoOptions, out resultInfo);

                        info.Info = resultInfo.Value;

                        if (copyInfoRes == Epic.OnlineServices.Result.Success) {
                            JoinGame(info);
                        }
                        else {
                            _log.Error("Failed to copy lobby info.");
                        }
                    }
                }
                else {
                    _log.Debug($"Lobby version error Version: {versionAttrib.Value.Data.Value.Value.AsInt64}, Expected: {CURRENT_VERSION}");
                    error = true;
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkMismatch"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                }
            }
            else {
                _log.Debug("Lobby had no version number");
                error = true;
                ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkMismatch"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
            }

            if (error) {
                Disconnect();
            }
        }

        /// <summary>
        /// Joins a lobby chosen in the platform UI only when Ready (base ready and logged in);
        /// otherwise the event is dropped.
        /// </summary>
        void OnJoinLobbyAccepted(ref Epic.OnlineServices.Lobby.JoinLobbyAcceptedCallbackInfo data) {
            if (Ready) {

                var lobbyDetailsHandleOptions = new Epic.OnlineServices.Lobby.CopyLobbyDetailsHandleByUiEventIdOptions { UiEventId = data.UiEventId };

                Epic.OnlineServices.Lobby.LobbyInterface interf = EpicHelper.Interface.GetLobbyInterface();
                Epic.OnlineServices.Lobby.LobbyDetails lobbyDetails = new();
                if (interf.CopyLobbyDetailsHandleByUiEventId(ref lobbyDetailsHandleOptions, out lobbyDetails) == Epic.OnlineServices.Result.Success) {
                    JoinGameByLobbyDetails(lobbyDetails);
                }
                else {
                    _log.Error("Failed to CopyLobbyDetailsHandleByUiEventId.");
                }
            }
        }

        static NetworkGameType GetGameType(Epic.OnlineServices.Lobby.LobbyPermissionLevel permission) {
            switch (permission) {
                case Epic.OnlineServices.Lobby.LobbyPermissionLevel.Joinviapresence:
                    return NetworkGameType.Friends;
                case Epic.OnlineServices.Lobby.LobbyPermissionLevel.Inviteonly:
                    return NetworkGameType.Private;
                default:
                    return NetworkGameType.Public;
            }
        }

        /// <summary>
        /// Friends and Private both map to join-via-presence, and other types to publicly
        /// advertised. A Private lobby differs by having PresenceEnabled false at creation and an
        /// empty presence record from UpdateJoinInfo. Callers switch a locked lobby to invite-only.
        /// </summary>
        Epic.OnlineServices.Lobby.LobbyPermissionLevel GetPermissionLevel(NetworkGameType gameType) {
            switch (gameType) {
                case NetworkGameType.Friends:
                case NetworkGameType.Private:
                    return Epic.OnlineServices.Lobby.LobbyPermissionLevel.Joinviapresence;
                default:
                    return Epic.OnlineServices.Lobby.LobbyPermissionLevel.Publicadvertised;
            }
        }

        /// <summary>
        /// Checks a lobby before joining: every DLC it requires is owned, its VERSION matches when
        /// details exist, and its bucket id contains this device's bucket id. Any failed check
        /// disconnects and sets DesiredState to Disconnected. A null lobby, or the lobby we are
        /// already in, returns with no effect.
        /// </summary>
        public override void JoinGame(LobbyInfo lobby) {
            bool error = false;

            if (lobby == null) return;
            if (lobby.Info.LobbyId == _currentLobbyId) return;

            int missingDlcId = lobby.MissingDLCId();
            if (missingDlcId != DLCManager.NO_DLC) {
                _log.Debug("Missing DLC to join lobby " + missingDlcId);
                DLCManager.Singleton.ShowMissingRequirement(missingDlcId);
                error = true;
            }

            if (!error && lobby.Details != null) {
                Epic.OnlineServices.Lobby.Attribute? versionAttrib = GetLobbyAttribute(lobby.Details, VERSION_ATTRIBUTE_KEY);
                if (!versionAttrib.HasValue || versionAttrib.Value.Data.Value.Value.AsInt64 != CURRENT_VERSION) {
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkMismatch"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    error = true;
                }
            }

            var currentBucketId = PlatformsExtraInfo.CurrentDeviceBucketID.ToString();

            if (!error)
            {
                // This is a substring test, not equality: any lobby whose bucket id text contains
                // the device's bucket id passes.
                if (!lobby.Info.BucketId.ToString().Contains(currentBucketId))
                {
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errFailedToJoinNonCrossPlayLobby"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    error = true;
                }
            }

            if (error) {
                Disconnect();
                DesiredState = NetworkSessionState.Disconnected;
                return;
            }

            // base.JoinGame runs before the sanctions gate. When a sanctions query starts here,
            // the SDK join request is not sent in this call.
            base.JoinGame(lobby);

            if (ShouldCheckForSanctions()) {
                CheckForSanctions();
                return;
            }

            if (ValidateSanctions()) { 
                // No join request goes out while a disconnect is still running, but DesiredState
                // is still set to JoiningGame below.
                if (CurrentState != NetworkSessionState.Disconnecting) {
                    _lobbyToJoin = null;
                    var joinOptions = new Epic.OnlineServices.Lobby.JoinLobbyOptions {
                        LocalUserId = EpicHelper.LocalUserId,
                        PresenceEnabled = true,
                        LobbyDetailsHandle = lobby.Details
                    };

                    EpicHelper.Interface.GetLobbyInterface().JoinLobby(ref joinOptions, null, OnLobbyJoinCallback);
                }
                DesiredState = NetworkSessionState.JoiningGame;
            }
        }

        /// <summary>
        /// Publishes the new cap as MAXMB and recomputes SLOTS from it.
        /// </summary>
        public override void ChangeLobbyMaxPlayers(uint maxPlayers) {
            base.ChangeLobbyMaxPlayers(maxPlayers);
            UpdateLobbyExtraInfo(MAXMEMBERS_ATTRIBUTE_KEY, (int)_maxPlayers);
            UpdateLobbyPlayerCount();
        }

        /// <summary>
        /// Publishes LOCKED and applies it through the SDK: while locked, invites are off and the
        /// permission is invite-only; on unlock, the permission for _gameType is restored.
        /// OnLobbyUpdateReceived also calls this on clients that are not host when LOCKED changes.
        /// </summary>
        public override void ChangeLobbyLocked(bool isLocked) {
            base.ChangeLobbyLocked(isLocked);
            UpdateLobbyExtraInfo(LOCKED_ATTRIBUTE_KEY, isLocked);
            SetInvitesAllowed(!isLocked);
            SetPermissionLevel(isLocked? Epic.OnlineServices.Lobby.LobbyPermissionLevel.Inviteonly : GetPermissionLevel(_gameType));
        }

        /// <summary>
        /// Writes the host's lobby attributes right after creation. NAME is "&lt;product user
        /// id&gt;;&lt;local name&gt;", the form ParseLobbyNames expects, and an empty local name
        /// fails the assertion. Setting _playerGuestsDirty makes Tick publish the GUESTS member
        /// attribute.
        /// </summary>
        void ModifyLobby() {
            _playerGuestsDirty = true;
            string localName = GetLocalName();
            Assert.Throw(!string.IsNullOrEmpty(localName), "Invalid name.");

            UpdateLobbyExtraInfo(MEMBERNAME_ATTRIBUTE_KEY, EpicHelper.LocalUserId.ToString() + ";" + localName);
            UpdateLobbyExtraInfo(VERSION_ATTRIBUTE_KEY, CURRENT_VERSION);
            UpdateLobbyExtraInfo(MAXMEMBERS_ATTRIBUTE_KEY, (int)_maxPlayers);
            UpdateLobbyExtraInfo(LOCKED_ATTRIBUTE_KEY, LobbyLocked);
            UpdateLobbyExtraInfo(GAMETYPE_ATTRIBUTE_KEY, (int)_gameType);
            UpdateLobbyExtraInfo(PLATFORM_ATTRIBUTE_KEY, (int)PlatformsExtraInfo.GetCurrentPlatform());
            UpdateLobbyExtraInfo(DLCREQUIREMENT_ATTRIBUTE_KEY, GameInfoBase.Singleton.GetDLCRequirementFlags());
            UpdateLobbyPlayerCount();
        }

        string GetLocalName() { // always use Steam name if available, otherwise fallback to Epic Display name.
            if (SteamHelper.Initialized) return Steamworks.SteamFriends.GetPersonaName();
            else if (IsLoggedIn && EpicHelper.EpicUserId != null) {
                // Without Steam, the name comes from the cached user info of the local user. Until
                // that entry exists the result is an empty string, which JustEnteredLobby and
                // ModifyLobby assert against.
                lock (_userInfoRequestsLock) {
                    if (_userInfoMapping.ContainsKey(EpicHelper.LocalUserId)) {
                        Epic.OnlineServices.UserInfo.UserInfoData? localInfo = _userInfoMapping[EpicHelper.LocalUserId];
                        return (string)localInfo.Value.DisplayName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// SLOTS is _maxPlayers minus member entries, so each local guest uses a slot. Example: 4
        /// max with a host, one guest and one remote player gives 1. If entries exceed the cap, the
        /// unsigned subtraction wraps and, in an unchecked context, the int cast turns the result
        /// negative: 4 max and 5 entries gives -1.
        /// </summary>
        void UpdateLobbyPlayerCount() {
            UpdateLobbyExtraInfo(SLOTSAVAILABLE_ATTRIBUTE_KEY, (int)(_maxPlayers - GetMemberCount()));
            SteamHelper.SetJoinInfo(_gameType, _currentLobbyId, (int)GetMemberCount(), (int)_maxPlayers);
        }

        /// <summary>
        /// Publishes every MemberInfo entry as a public attribute on the local member. Unlike
        /// PushLobbyExtraInfo it runs on host and clients alike, since each member writes only its
        /// own attributes.
        /// </summary>
        public override void PushMemberInfo() {
            base.PushMemberInfo();

            var interf = EpicHelper.Interface.GetLobbyInterface();
            var options = new Epic.OnlineServices.Lobby.UpdateLobbyModificationOptions {
                LobbyId = _currentLobbyId,
                LocalUserId = EpicHelper.LocalUserId
            };

            Epic.OnlineServices.Lobby.LobbyModification modif = null;
            var res = interf.UpdateLobbyModification(ref options, out modif);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not create lobby modification. Error code: {res}");
                return;
            }

            foreach (var entry in MemberInfo) {
                AddMemberModificationAttribute(modif, entry.Key, entry.Value.AsAttributeDataValue(), Epic.OnlineServices.Lobby.LobbyAttributeVisibility.Public);
            }

            var finishOptions = new Epic.OnlineServices.Lobby.UpdateLobbyOptions() { LobbyModificationHandle = modif };
            interf.UpdateLobby(ref finishOptions, null, OnLobbyUpdateFinished);
        }

        public override void InviteNetworkUser(NetworkUserInfo user) {
            base.InviteNetworkUser(user);
        }

        void OnLobbyUpdateFinished(ref Epic.OnlineServices.Lobby.UpdateLobbyCallbackInfo data) {
        }

        /// <summary>
        /// On success, JustEnteredLobby finishes the join. wasJoining is read first because
        /// JustEnteredLobby sets DesiredState to Playing. If the join was no longer wanted when it
        /// completed, the lobby is left at once. NotFound and full-lobby failures show a popup, and
        /// every failure ends Disconnected.
        /// </summary>
        void OnLobbyJoinCallback(ref Epic.OnlineServices.Lobby.JoinLobbyCallbackInfo data) {
            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                var wasJoining = DesiredState == NetworkSessionState.JoiningGame || DesiredState == NetworkSessionState.JoiningInvite;
                JustEnteredLobby((string)data.LobbyId, false);

                if (!wasJoining) {
                    Disconnect();
                }
            }
            else {
                if (data.ResultCode == Epic.OnlineServices.Result.NotFound) {
                    LastNetworkError = NetworkError.LobbyNotFound;
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkLobbyNotFound"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                }
                else if (data.ResultCode == Epic.OnlineServices.Result.LobbyTooManyPlayers) {
                    LastNetworkError = NetworkError.LobbyFull;
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkGameFull"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                }
                CurrentState = NetworkSessionState.Disconnected;
                DesiredState = NetworkSessionState.Disconnected;
            }
        }

        /// <summary>
        /// Like OnLobbyJoinCallback, it captures whether creation was still wanted before
        /// JustEnteredLobby overwrites DesiredState, then writes the lobby attributes with
        /// ModifyLobby. An id clash increments _createLobbyIdAttempts and is retried from Tick
        /// through _attemptLobbyCreation. Only UnexpectedError shows a popup; other failures are
        /// logged and disconnect.
        /// </summary>
        void OnCreateLobbyCallback(ref Epic.OnlineServices.Lobby.CreateLobbyCallbackInfo data) {
            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                var wasCreating = DesiredState == NetworkSessionState.CreatingGame;
                JustEnteredLobby((string)data.LobbyId, true);
                ModifyLobby();
                if (!wasCreating) {
                    Disconnect();
                }
            }
            else {
                if (data.ResultCode == Epic.OnlineServices.Result.LobbyLobbyAlreadyExists) {
                    _createLobbyIdAttempts++;
                    _attemptLobbyCreation = true;
                }
                else {
                    _log.Error("Failed to create lobby " + data.ResultCode);
                    if (data.ResultCode == Epic.OnlineServices.Result.UnexpectedError) {
                        LastNetworkError = NetworkError.FailedToCreateLobby;
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("errNetworkFailedCreateLobby"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    }

                    Disconnect();
                    CurrentState = NetworkSessionState.Disconnected;
                    DesiredState = CurrentState;
                }
            }
        }

        /// <summary>
        /// Gives each local player an Epic user info with the local product user id and a one-bit
        /// guest id by local order: the first gets 1, the second 2, the third 4. Players that
        /// already had an info keep it, with the id and guest updated. Only newly created infos are
        /// added as members.
        /// </summary>
        void SetupLocalNetworkUserInfo(Epic.OnlineServices.ProductUserId user) {
            int localGuest = 0;
            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                if (player.IsLocalPlayer)
                {
                    bool newInfo = false;
                    if (player.NetInfo == null)
                    {
                        player.NetInfo = new NetworkUserInfoEpic(true);
                        newInfo = true;
                    }

                    if (player.NetInfo is NetworkUserInfoEpic) ((NetworkUserInfoEpic)player.NetInfo).UserID = user;

                    player.NetInfo.Guest = (GuestID)((localGuest==0)? 1 : 1 << localGuest);

                    localGuest++;

                    if (newInfo)
                    {
                        AddMember(player.NetInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the key is absent. The SDK result code is not checked, so callers rely
        /// on HasValue. Reading AsInt64 or AsBool from the result assumes the key was stored with
        /// that type.
        /// </summary>
        Epic.OnlineServices.Lobby.Attribute? GetLobbyAttribute(Epic.OnlineServices.Lobby.LobbyDetails details, string keyName) {
            Epic.OnlineServices.Lobby.Attribute? outAttrib = null;
            Epic.OnlineServices.Lobby.LobbyDetailsCopyAttributeByKeyOptions copyAttribOption = new() { AttrKey = keyName };
            details.CopyAttributeByKey(ref copyAttribOption, out outAttrib);
            return outAttrib;
        }

        Epic.OnlineServices.Lobby.Attribute? GetLobbyMemberAttribute(Epic.OnlineServices.Lobby.LobbyDetails details, Epic.OnlineServices.ProductUserId member, string keyName) {
            Epic.OnlineServices.Lobby.Attribute? outAttrib = null;
            Epic.OnlineServices.Lobby.LobbyDetailsCopyMemberAttributeByKeyOptions copyAttribOption = new Epic.OnlineServices.Lobby.LobbyDetailsCopyMemberAttributeByKeyOptions
            {
                TargetUserId = member,
                AttrKey = keyName
            };
            details.CopyMemberAttributeByKey(ref copyAttribOption, out outAttrib);
            return outAttrib;
        }

        /// <summary>
        /// Publishes the channel as a member attribute; SyncPlayerMembers on other clients copies
        /// it into their entries for this user.
        /// </summary>
        public override void SetChannel(byte channel) {
            base.SetChannel(channel);
            UpdateMemberInfo(CHANNEL_ATTRIBUTE_KEY, Channel);
        }

        /// <summary>
        /// Finishes entering a created or joined lobby. Both states become Playing, notifications
        /// are subscribed, and the local NAME and PLATFORM member attributes are set. The lobby
        /// details then give max players, lock, host flag, bucket id, game type and presence, and
        /// each remote member is synced from its GUESTS attribute. A failed sync is reported as a
        /// full lobby and disconnects.
        /// </summary>
        public override void JustEnteredLobby(string lobbyId, bool created) {
            base.JustEnteredLobby(lobbyId, created);

            CurrentState = NetworkSessionState.Playing;
            DesiredState = CurrentState;


            SubscribeToConnectionRequests();
            SubscribeToLobbyUpdates();

            string localName = GetLocalName();
            Assert.Throw(!string.IsNullOrEmpty(localName), "Invalid name.");

            // Member data
            UpdateMemberInfo(MEMBERNAME_ATTRIBUTE_KEY, localName);
            // The member PLATFORM attribute is always Platforms.Epic, whereas the lobby PLATFORM
            // attribute carries the actual platform.
            UpdateMemberInfo(PLATFORM_ATTRIBUTE_KEY, (int)Platforms.Epic);

            var detailsOptions = new Epic.OnlineServices.Lobby.CopyLobbyDetailsHandleOptions { LocalUserId = EpicHelper.LocalUserId, LobbyId = lobbyId };

            Epic.OnlineServices.Lobby.LobbyInterface interf = EpicHelper.Interface.GetLobbyInterface();
            if (interf.CopyLobbyDetailsHandle(ref detailsOptions, out _currentLobbyDetails) == Epic.OnlineServices.Result.Success) {
                ParseLobbyNames(_currentLobbyDetails);

                Epic.OnlineServices.Lobby.Attribute? maxPlayersAttrib = GetLobbyAttribute(_currentLobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                if (maxPlayersAttrib.HasValue) {
                    _maxPlayers = (uint)maxPlayersAttrib.Value.Data.Value.Value.AsInt64.Value;
                }

                bool locked = false;
                Epic.OnlineServices.Lobby.Attribute? lockedAttrib = GetLobbyAttribute(_currentLobbyDetails, LOCKED_ATTRIBUTE_KEY);
                if (lockedAttrib.HasValue) locked = lockedAttrib.Value.Data.Value.Value.AsBool.Value;
                LobbyLocked = locked;

                Epic.OnlineServices.Lobby.LobbyDetailsGetLobbyOwnerOptions ownerOptions = new();
                Epic.OnlineServices.ProductUserId lobbyOwnerId = _currentLobbyDetails.GetLobbyOwner(ref ownerOptions);
                // The host flag comes from the lobby owner, not from the created argument; a later
                // Promoted status updates it.
                _isHost = lobbyOwnerId == EpicHelper.LocalUserId;

                // Kick requests left from a previous lobby are dropped.
                _usersToKick.Clear();

                SetupLocalNetworkUserInfo(EpicHelper.LocalUserId);

                Epic.OnlineServices.Lobby.LobbyDetailsInfo? lobbyDetailsInfo = null;
                Epic.OnlineServices.Lobby.LobbyDetailsCopyInfoOptions infoOptions = new();
                var copyInfoRes = _currentLobbyDetails.CopyInfo(ref infoOptions, out lobbyDetailsInfo);
                if (copyInfoRes != Epic.OnlineServices.Result.Success) {
                    _log.Error("Failed to copy lobby info.");
                }
                else _currentBucketId = (string)lobbyDetailsInfo.Value.BucketId;
                    
                Epic.OnlineServices.Lobby.Attribute? gameTypeAttrib = GetLobbyAttribute(_currentLobbyDetails, GAMETYPE_ATTRIBUTE_KEY);
                if (gameTypeAttrib.HasValue) _gameType = (NetworkGameType)gameTypeAttrib.Value.Data.Value.Value.AsInt64.Value;

                UpdateJoinInfo(lobbyId);

                bool error = false;

                Epic.OnlineServices.Lobby.LobbyDetailsGetMemberCountOptions memberCountOptions = new();
                uint memberCount = _currentLobbyDetails.GetMemberCount(ref memberCountOptions);
                // Stops at the first failed sync. The local user is skipped because
                // SetupLocalNetworkUserInfo has just set up its entries.
                for (uint i = 0; i < memberCount && !error; ++i) {
                    Epic.OnlineServices.Lobby.LobbyDetailsGetMemberByIndexOptions byIndexOptions = new() { MemberIndex = i };
                    Epic.OnlineServices.ProductUserId userId = _currentLobbyDetails.GetMemberByIndex(ref byIndexOptions);

                    if (userId != EpicHelper.LocalUserId)
                    {
                        error = !SyncPlayerMembers(userId);
                    }
                }

                if (error) {
                    LastNetworkError = NetworkError.LobbyFull;
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkGameFull"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    Disconnect();
                }
                else if (locked) {
                    // The host reaches this check right after creation, before ModifyLobby writes
                    // LOCKED, so it reads unlocked and is not sent away.
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkGameLockedJoin"), Popup.PopupType.Info, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                    Disconnect();
                }
                else {
                    // Only clients switch the game and the players into network mode here.
                    if (!_isHost) {
                        GameInfoBase.Singleton.JoinNetworkGame();
                        PlayerManager.Singleton.JoinNetworkGame();
                    }

                    _playerGuestsDirty = true;
                }

                // Host points at the owner's main entry, and stays null if the owner has no entry
                // with the main guest bit yet.
                Host = GetUserInfoByProductUserID(lobbyOwnerId, GuestID.Main);
            }
            else {
                _log.Error("Failed to get lobby details.");
            }
        }

        /// <summary>
        /// Records the lobby id and advertises it through Steam join info and the Epic presence
        /// LOBBY_ID record, which friends read in OnPresenceChanged. Private games publish an empty
        /// record, so friends see no lobby. An empty lobbyId, as sent on leaving, clears the
        /// record. Steam join info gets a member count of 1 here; UpdateLobbyPlayerCount sends the
        /// real count.
        /// </summary>
        void UpdateJoinInfo(string lobbyId) {
            _currentLobbyId = lobbyId;
            SteamHelper.SetJoinInfo(_gameType, _currentLobbyId, 1, (int)_maxPlayers);

            var interf = EpicHelper.Interface.GetPresenceInterface();

            Epic.OnlineServices.Presence.CreatePresenceModificationOptions modifOptions = new() {
                LocalUserId = EpicHelper.EpicUserId
            };

            bool online = _gameType != NetworkGameType.Private;
            Epic.OnlineServices.Presence.PresenceModificationSetDataOptions dataOptions = new() { 
                Records = new Epic.OnlineServices.Presence.DataRecord[1] {
                    new() {
                        Key = LOBBYID_PRESENCE_KEY,
                        Value = online ? _currentLobbyId : ""
                    }
                }
            };

            Epic.OnlineServices.Presence.PresenceModification modif = new();
            var res = interf.CreatePresenceModification(ref modifOptions, out modif);

            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error("Failed to create presence modification. Result: " + res);
                return;
            }

            res = modif.SetData(ref dataOptions);
            if (res != Epic.OnlineServices.Result.Success) {
                _log.Error("Failed to set join info. Result: " + res);
                return;
            }

            Epic.OnlineServices.Presence.SetPresenceOptions presenceOptions = new() { 
                LocalUserId = EpicHelper.EpicUserId,
                PresenceModificationHandle = modif
            };

            interf.SetPresence(ref presenceOptions, null, SetJoinInfoCompleted);
        }

        /// <summary>
        /// Teardown runs only if the state was neither Disconnecting nor Disconnected before
        /// base.Disconnect. It clears notifications, pending kicks and creation retries, and sends
        /// LeaveLobby when a lobby id is set. OnLeaveLobby finishes: it sets Disconnected, clears
        /// presence and lobby details, and transitions.
        /// </summary>
        public override void Disconnect(bool transition = false) {
            var wasDisconnecting = CurrentState == NetworkSessionState.Disconnecting;
            var wasDisconnected = CurrentState == NetworkSessionState.Disconnected;
            base.Disconnect(transition);

            if (!wasDisconnecting && !wasDisconnected) {
                _usersToKick.Clear();
                _attemptLobbyCreation = false;
                UnsubscribeFromConnectionRequests();
                UnsubscribeFromLobbyUpdates();

                if (_currentLobbyId.Length > 0) {
                    Epic.OnlineServices.Lobby.LeaveLobbyOptions leaveOptions = new() { LobbyId = _currentLobbyId, LocalUserId = EpicHelper.LocalUserId };
                    EpicHelper.Interface.GetLobbyInterface().LeaveLobby(ref leaveOptions, null, OnLeaveLobby);
                }
            }

            // With no lobby to leave (a join refused before one was entered), the teardown ends here.
            if (_currentLobbyId.Length == 0 && CurrentState == NetworkSessionState.Disconnecting) {
                Epic.OnlineServices.Lobby.LeaveLobbyCallbackInfo noLobby = new() { ResultCode = Epic.OnlineServices.Result.Success };
                OnLeaveLobby(ref noLobby);
            }
        }

        /// <summary>
        /// AlreadyPending means another leave is running and its own callback will finish the
        /// teardown, so this result is ignored. Any other result, errors included, completes the
        /// disconnect.
        /// </summary>
        void OnLeaveLobby(ref Epic.OnlineServices.Lobby.LeaveLobbyCallbackInfo data) {
            if (data.ResultCode != Epic.OnlineServices.Result.AlreadyPending) {
                CurrentState = NetworkSessionState.Disconnected;
                // Clearing the presence record stops friends from seeing the lobby that was left.
                UpdateJoinInfo("");

                _currentLobbyDetails = null;
                TransitionToDesiredState();
            }

        }

        /// <summary>
        /// Runs each tick while the Epic interface exists. It starts the next display-name batch
        /// when none is in flight and retries lobby creation when the limiter allows. While
        /// connected, it also kicks timed-out members, keeps P2P subscriptions in step with network
        /// status, and republishes the GUESTS mask when dirty.
        /// </summary>
        public override void Tick(float deltaTime) {
            base.Tick(deltaTime);

            if (EpicHelper.Interface != null) {
                if (_queriedUserIds == null) FetchNextDisplayName();

                // The limiter's Tick comes first in the condition, so it advances every frame even
                // when no retry is pending.
                if (_lobbyCreationRateLimiter.Tick(deltaTime) && _attemptLobbyCreation) {
                    _attemptLobbyCreation = false;
                    CreateLobbyInternal();
                }

                if (IsConnected) {
                    HandleTimeout();

                    // Subscriptions are dropped while offline and added again once online; the
                    // subscribe method skips those already registered.
                    if (EpicHelper.Interface.GetNetworkStatus() == Epic.OnlineServices.Platform.NetworkStatus.Online) {
                        SubscribeToConnectionRequests();
                    }
                    else {
                        UnsubscribeFromConnectionRequests();
                    }

                    if (_playerGuestsDirty) {
                        UpdateMemberInfo(GUESTS_ATTRIBUTE_KEY, (int)PlayerManager.Singleton.GetLocalGuests());
                        _playerGuestsDirty = false;
                    }
                }
            }
        }

        void HandleTimeout() {
            if (IsHost) {
                CleanupTimedOutMembers();
            }
        }

        /// <summary>
        /// Kicks timed-out remote members one at a time and restarts the scan after each kick. The
        /// loop ends only because KickPlayer puts the member in _usersToKick, which makes
        /// TryCleanupTimedOutMember return false for it on the next pass.
        /// </summary>
        void CleanupTimedOutMembers() {
            if (!IsHost) return;

            bool finished = false;
            while (!finished) {
                finished = true;
                lock (_memberLock) {
                    for (int i = _members.Count - 1; i >= 0; --i) {
                        var user = _members[i];
                        if (TryCleanupTimedOutMember(user)) {
                            // changed loop, restart checks
                            finished = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Local players and guests are never kicked for timeout. ReceivePackets resets the timeout
        /// of a sender's main entry on every packet.
        /// </summary>
        bool TryCleanupTimedOutMember(NetworkUserInfo member) {
            if (!IsHost) return false;
            if (!member.IsLocal && !member.IsGuest && member.IsTimedOut) {
                if (!_usersToKick.Contains(member)) {
                    KickPlayer(member);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// After a successful login, registers the invite, UI-join and presence notifications, each
        /// only once since its id stays non-zero. It then starts a pending ConnectToLobby join,
        /// clears it, and transitions. A failed login sets both states to Disconnected.
        /// </summary>
        public void LoginResult(bool success) {
            if (success) {
                var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                if (_joinLobbyAcceptedNotificationId == 0) {
                    Epic.OnlineServices.Lobby.AddNotifyJoinLobbyAcceptedOptions joinAcceptedOptions = new();
                    _joinLobbyAcceptedNotificationId = lobbyInterface.AddNotifyJoinLobbyAccepted(ref joinAcceptedOptions, null, OnJoinLobbyAccepted);
                }
                if (_lobbyInviteAcceptedNotificationId == 0) {
                    Epic.OnlineServices.Lobby.AddNotifyLobbyInviteAcceptedOptions inviteAcceptedOptions = new();
                    _lobbyInviteAcceptedNotificationId = lobbyInterface.AddNotifyLobbyInviteAccepted(ref inviteAcceptedOptions, null, OnLobbyInviteAccepted);
                }
                if (_lobbyInviteReceivedNotificationId == 0) {
                    Epic.OnlineServices.Lobby.AddNotifyLobbyInviteReceivedOptions inviteReceivedOptions = new();
                    _lobbyInviteReceivedNotificationId = lobbyInterface.AddNotifyLobbyInviteReceived(ref inviteReceivedOptions, null, OnLobbyInviteReceived);
                }

                if (_presenceChangeNotificationId == 0) {
                    var presenceInterface = EpicHelper.Interface.GetPresenceInterface();
                    Epic.OnlineServices.Presence.AddNotifyOnPresenceChangedOptions presenceChangedOptions = new();
                    _presenceChangeNotificationId = presenceInterface.AddNotifyOnPresenceChanged(ref presenceChangedOptions, null, OnPresenceChanged);
                }

                if (ConnectToLobby != "")
                {
                    FindSpecificLobbyToJoinAndJoin(ConnectToLobby);
                    ConnectToLobby = "";
                }

                TransitionToDesiredState();
            }
            else {
                DesiredState = NetworkSessionState.Disconnected;
                CurrentState = NetworkSessionState.Disconnected;
            }
        }

        /// <summary>
        /// Reads at most 12 packets per call from all channels and stops early when the queue is
        /// empty (NotFound). Packets on other sockets, or from users with no main member entry, are
        /// dropped. Accepted packets go to the packet manager with CurrentSender set. Other errors
        /// are logged, and the loop continues.
        /// </summary>
        public override void ReceivePackets() {
            base.ReceivePackets();

            var interf = EpicHelper.Interface.GetP2PInterface();
            var options = new Epic.OnlineServices.P2P.ReceivePacketOptions {
                LocalUserId = EpicHelper.LocalUserId,
                MaxDataSizeBytes = MAX_PACKET_SIZE,
                RequestedChannel = null  // null means all channels
            };

            // One buffer serves every packet in the call, and the reader covers the whole buffer,
            // so the packet manager must stay within numReceived bytes.
            byte[] buffer = new byte[MAX_PACKET_SIZE];
            ArraySegment<byte> outData = new ArraySegment<byte>(buffer);

            byte outChannel = 0;
            int count = 12;
            uint numReceived = 0;

            Epic.OnlineServices.ProductUserId remoteUser = new Epic.OnlineServices.ProductUserId();
            Epic.OnlineServices.P2P.SocketId socketId = default;
            for (int i = 0; i < count; i++) {
                var res = interf.ReceivePacket(ref options, ref remoteUser, ref socketId, out outChannel, outData, out numReceived);
                if (res == Epic.OnlineServices.Result.NotFound) {
                    return;
                }
                else if (res == Epic.OnlineServices.Result.Success) {
                    if (socketId.SocketName == SOCKET_NAME) {
                        NetworkUserInfo info = GetUserInfoByProductUserID(remoteUser, GuestID.Main);
                        if (numReceived >= 0 && info != null) {
                            CurrentSender = info;
                            BinaryReader reader = new SyrirenBinaryReader(new MemoryStream(buffer));
                            _packetManager.Receive(reader, (int)numReceived);
                            // Each received packet resets the sender's timeout, which keeps
                            // CleanupTimedOutMembers from kicking an active peer.
                            info.ResetTimeout();
                        }
                    }
                }
                else {
                    _log.Error($"HandleReceivedMessages: error while reading data, code: {res}.");
                }
            }
        }

        /// <summary>
        /// Moves every pending id into _queriedUserIds under the lock and asks Connect for their
        /// account mappings. While the batch is non-null, Tick does not call this again.
        /// OnQueryProductUserIdMappings sets the batch back to null whatever the result.
        /// </summary>
        void FetchNextDisplayName() {
            if (_userInfoRequests.Count > 0) {
                lock (_userInfoRequestsLock) {
                    _queriedUserIds = _userInfoRequests.ToArray();
                    _userInfoRequests.Clear();
                }

                if (_queriedUserIds.Length == 0) {
                    _queriedUserIds = null;
                    return;
                }

                var userOptions = new Epic.OnlineServices.Connect.QueryProductUserIdMappingsOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    ProductUserIds = _queriedUserIds
                };

                var connect = EpicHelper.Interface.GetConnectInterface();
                connect.QueryProductUserIdMappings(ref userOptions, null, OnQueryProductUserIdMappings);
            }
        }

        /// <summary>
        /// When a queried id maps to an Epic account, that account's user info is queried, with the
        /// product user id as client data for OnQueryUserInfo. With no Epic mapping, the first
        /// linked Steam or Epic external account supplies the name, which replaces any cached one.
        /// A failed batch is not queued again, but GetDisplayName queues uncached ids anew.
        /// </summary>
        void OnQueryProductUserIdMappings(ref Epic.OnlineServices.Connect.QueryProductUserIdMappingsCallbackInfo data) {
            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                var connect = EpicHelper.Interface.GetConnectInterface();
                var user = EpicHelper.Interface.GetUserInfoInterface();

                lock (_userInfoRequestsLock) {
                    foreach (var userId in _queriedUserIds) {
                        Epic.OnlineServices.Connect.GetProductUserIdMappingOptions userIdMappingOptions = new()
                        {
                            AccountIdType = Epic.OnlineServices.ExternalAccountType.Epic,
                            LocalUserId = EpicHelper.LocalUserId,
                            TargetProductUserId = userId
                        };

                        Epic.OnlineServices.Utf8String targetUserId = null;
                        var getMappingResult = connect.GetProductUserIdMapping(ref userIdMappingOptions, out targetUserId);


                        if (getMappingResult == Epic.OnlineServices.Result.NotFound)
                        {
                            // Try find alternative methods of retreiving the display name
                            Epic.OnlineServices.Connect.GetProductUserExternalAccountCountOptions getProductUserExternalAccountCountOptions = new()
                            {
                                TargetUserId = userId
                            };

                            uint count = connect.GetProductUserExternalAccountCount(ref getProductUserExternalAccountCountOptions);

                            bool foundSteam = false;

                            for (int i = 0; i < count && !foundSteam; ++i)
                            {
                                Epic.OnlineServices.Connect.CopyProductUserExternalAccountByIndexOptions copyProductUserExternalAccountByIndexOptions = new()
                                {
                                    ExternalAccountInfoIndex = (uint)i,
                                    TargetUserId = userId,
                                };

                                Epic.OnlineServices.Connect.ExternalAccountInfo? outExternalAccountInfo = null;

                                connect.CopyProductUserExternalAccountByIndex(ref copyProductUserExternalAccountByIndexOptions, out outExternalAccountInfo);

                                // Accounts of other types are skipped, and the first Steam or Epic
                                // account ends the loop.
                                if (outExternalAccountInfo.Value.AccountIdType != Epic.OnlineServices.ExternalAccountType.Steam &&
                                    outExternalAccountInfo.Value.AccountIdType != Epic.OnlineServices.ExternalAccountType.Epic)
                                    continue;

                                UserInfoData userData = new() { DisplayName = outExternalAccountInfo.Value.DisplayName };
                                AddInfoMappingRequest(userId, userData, true);
                                foundSteam = true;
                            }
                        }

                        if (getMappingResult == Epic.OnlineServices.Result.Success)
                        {
                            var convertedUserId = Epic.OnlineServices.EpicAccountId.FromString(targetUserId);

                            // Create the query options, with the current user and userId that we are trying to retrieve
                            Epic.OnlineServices.UserInfo.QueryUserInfoOptions options = new()
                            {
                                LocalUserId = EpicHelper.EpicUserId,
                                TargetUserId = convertedUserId
                            };

                            // Query the UserInfo from the Epic Account Id
                            user.QueryUserInfo(ref options, userId, OnQueryUserInfo);
                        }
                    }
                }
            }

            lock (_userInfoRequestsLock) {
                _queriedUserIds = null;
            }
        }

        /// <summary>
        /// Caches the Epic user info under the product user id passed as client data. A friend's
        /// entry is replaced, so a name first taken from lobby attributes gives way to the queried
        /// one.
        /// </summary>
        void OnQueryUserInfo(ref Epic.OnlineServices.UserInfo.QueryUserInfoCallbackInfo data) {
            if (data.ResultCode == Epic.OnlineServices.Result.Success) {
                if (data.ClientData != null) {
                    Epic.OnlineServices.ProductUserId userId = (Epic.OnlineServices.ProductUserId)data.ClientData;

                    // Collect the user data and assign it to displayName
                    AddInfoMappingRequest(userId, EpicHelper.GetUserInfo(data.TargetUserId), IsProductUserIdAFriend(userId));
                }
            }
        }

        /// <summary>
        /// Scans Friends for an Epic entry with this product user id.
        /// </summary>
        bool IsProductUserIdAFriend(Epic.OnlineServices.ProductUserId userid) {
            foreach (var user in Friends) {
                var epic = user as NetworkUserInfoEpic;
                if (epic != null) {
                    if (epic.UserID == userid) return true;
                }
            }

            return false;
        }

        /*
         * NetworkUserInfo GetUserInfoByProductUserId
         * Helper function to retrieve the NetworkUserInfo object that relates to the provided
         * ProductUserId.
         */
        NetworkUserInfo GetUserInfoByProductUserID(Epic.OnlineServices.ProductUserId id, GuestID guest = GuestID.All) {
            // The guest mask picks entries: the first entry of the user whose guest bits overlap
            // guest is returned. GuestID.Main finds the main entry only. The scan is linear in the
            // member count.
            uint count = GetMemberCount();
            for (uint i = 0; i < count; ++i) {
                var user = GetMemberInfo(i);
                if (user is NetworkUserInfoEpic && id == ((NetworkUserInfoEpic)user).UserID && (user.Guest & guest) != 0) return user;
            }
            return null;
        }

        /// <summary>
        /// Registers the lobby, member-attribute and member-status notifications for the lobby just
        /// entered. UnsubscribeFromLobbyUpdates, called from Disconnect, removes them.
        /// </summary>
        void SubscribeToLobbyUpdates() {
            var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            Epic.OnlineServices.Lobby.AddNotifyLobbyUpdateReceivedOptions lobbyUpdateOptions = new();
            _lobbyUpdateNotificationId = lobbyInterface.AddNotifyLobbyUpdateReceived(ref lobbyUpdateOptions, null, OnLobbyUpdateReceived);
            Epic.OnlineServices.Lobby.AddNotifyLobbyMemberUpdateReceivedOptions memberUpdateOptions = new();
            _memberUpdateNotificationId = lobbyInterface.AddNotifyLobbyMemberUpdateReceived(ref memberUpdateOptions, null, OnMemberUpdateReceived);
            Epic.OnlineServices.Lobby.AddNotifyLobbyMemberStatusReceivedOptions memberStatusOptions = new();
            _memberStatusNotificationId = lobbyInterface.AddNotifyLobbyMemberStatusReceived(ref memberStatusOptions, null, OnMemberStatusReceived);
        }

        void UnsubscribeFromLobbyUpdates() {
            var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            if (_lobbyUpdateNotificationId != 0) {
                lobbyInterface.RemoveNotifyLobbyUpdateReceived(_lobbyUpdateNotificationId);
                _lobbyUpdateNotificationId = 0;
            }
            if (_memberUpdateNotificationId != 0) {
                lobbyInterface.RemoveNotifyLobbyMemberUpdateReceived(_memberUpdateNotificationId);
                _memberUpdateNotificationId = 0;
            }
            if (_memberStatusNotificationId != 0) {
                lobbyInterface.RemoveNotifyLobbyMemberStatusReceived(_memberStatusNotificationId);
                _memberStatusNotificationId = 0;
            }
        }

        /// <summary>
        /// Registers the four P2P notifications for the GAME socket, each only while its id is
        /// zero. Tick calls this every frame while online, so repeated calls do nothing, and a
        /// registration that returned zero is tried again on the next call.
        /// </summary>
        void SubscribeToConnectionRequests() {
            var interf = EpicHelper.Interface.GetP2PInterface();

            if (_connectionNotificationId == 0) {
                var optionsHandle = new Epic.OnlineServices.P2P.AddNotifyPeerConnectionRequestOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    SocketId = _socket
                };
                _connectionNotificationId = interf.AddNotifyPeerConnectionRequest(ref optionsHandle, null, OnIncomingConnectionRequest);
                if (_connectionNotificationId == 0) {
                    _log.Error("P2PNAT SubscribeToConnectionRequests: could not subscribe, bad notification id returned.");
                }
            }

            if (_disconnectNotificationId == 0) {
                var closedOptionsHandle = new Epic.OnlineServices.P2P.AddNotifyPeerConnectionClosedOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    SocketId = _socket
                };
                _disconnectNotificationId = interf.AddNotifyPeerConnectionClosed(ref closedOptionsHandle, null, OnRemoteConnectionClosed);
                if (_disconnectNotificationId == 0) {
                    _log.Error("P2PNAT AddNotifyPeerConnectionClosed: could not subscribe, bad notification id returned.");
                }
            }

            if (_interruptConnectionNotificationId == 0) {
                var interruptOptionsHandle = new Epic.OnlineServices.P2P.AddNotifyPeerConnectionInterruptedOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    SocketId = _socket
                };
                _interruptConnectionNotificationId = interf.AddNotifyPeerConnectionInterrupted(ref interruptOptionsHandle, null, OnRemoteConnectionInterrupted);
                if (_interruptConnectionNotificationId == 0) {
                    _log.Error("P2PNAT AddNotifyPeerConnectionInterrupted: could not subscribe, bad notification id returned.");
                }
            }

            if (_establishedConnectionNotificationId == 0) {
                var establishedOptionsHandle = new Epic.OnlineServices.P2P.AddNotifyPeerConnectionEstablishedOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    SocketId = _socket
                };
                _establishedConnectionNotificationId = interf.AddNotifyPeerConnectionEstablished(ref establishedOptionsHandle, null, OnRemoteConnectionEstablished);
                if (_establishedConnectionNotificationId == 0) {
                    _log.Error("P2PNAT AddNotifyPeerConnectionEstablished: could not subscribe, bad notification id returned.");
                }
            }
        }

        /// <summary>
        /// Closes the SDK connection only for a remote Epic user that is P2P-connected, then clears
        /// the flag. Local and unconnected users get only the base handling.
        /// </summary>
        protected override void CloseConnection(NetworkUserInfo user) {
            base.CloseConnection(user);
            if (user.P2PConnected && user is NetworkUserInfoEpic && !user.IsLocal) {
                NetworkUserInfoEpic epicUser = (NetworkUserInfoEpic)user;

                var interf = EpicHelper.Interface.GetP2PInterface();
                var options = new Epic.OnlineServices.P2P.CloseConnectionOptions {
                    LocalUserId = EpicHelper.LocalUserId,
                    RemoteUserId = epicUser.UserID,
                    SocketId = _socket
                };

                interf.CloseConnection(ref options);
                user.P2PConnected = false;
            }
        }


        /// <summary>
        /// Requests for any socket name other than GAME are logged and left unanswered. Requests on
        /// GAME are accepted at once on the default socket.
        /// </summary>
        void OnIncomingConnectionRequest(ref Epic.OnlineServices.P2P.OnIncomingConnectionRequestInfo data) {
            if (data.SocketId?.SocketName != SOCKET_NAME) {
                _log.Error("EOS P2PNAT OnIncomingConnectionRequest: bad socket id.");
                return;
            }

            Epic.OnlineServices.P2P.P2PInterface p2pInterface = EpicHelper.Interface.GetP2PInterface();

            Epic.OnlineServices.P2P.AcceptConnectionOptions options = new() {
                LocalUserId = EpicHelper.LocalUserId,
                RemoteUserId = data.RemoteUserId,
                SocketId = _socket
            };

            var acceptResult = p2pInterface.AcceptConnection(ref options);
            if (acceptResult != Epic.OnlineServices.Result.Success) {
                _log.Error($"OnIncomingConnectionRequest: error while accepting connection, code: {acceptResult}.");
            }
        }

        /// <summary>
        /// Closed and interrupted connections only clear P2PConnected on the user's first matching
        /// entry. Removing members is left to lobby status events and timeouts.
        /// </summary>
        void OnRemoteConnectionClosed(ref Epic.OnlineServices.P2P.OnRemoteConnectionClosedInfo data) {
            NetworkUserInfo user = GetUserInfoByProductUserID(data.RemoteUserId);
            if (user != null) {
                user.P2PConnected = false;
                _log.Info($"Remote Connection Closed: {user.GetDebugDisplayName()}, code: {data.Reason.ToString()}.");
            }
        }

        void OnRemoteConnectionInterrupted(ref Epic.OnlineServices.P2P.OnPeerConnectionInterruptedInfo data) {
            NetworkUserInfo user = GetUserInfoByProductUserID(data.RemoteUserId);
            if (user != null) {
                user.P2PConnected = false;
                _log.Info($"Remote Connection Interrupted: {user.GetDebugDisplayName()}.");
            }
        }

        /// <summary>
        /// Marks the peer connected and records whether a relay is used. It stores the socket id
        /// that SendPacketTo then uses for this peer, and flags the entry for sync when the local
        /// side is host.
        /// </summary>
        void OnRemoteConnectionEstablished(ref Epic.OnlineServices.P2P.OnPeerConnectionEstablishedInfo data) {
            NetworkUserInfoEpic user = (NetworkUserInfoEpic)GetUserInfoByProductUserID(data.RemoteUserId);
            if (user != null) {
                user.P2PConnected = true;
                user.UsingNetworkRelay = data.NetworkType == Epic.OnlineServices.P2P.NetworkConnectionType.RelayedConnection;
                user.NeedsSync = IsHost;
                user.SocketId = data.SocketId;
                _log.Info($"Remote Connection Established: {user.GetDebugDisplayName()} Connection: {data.ConnectionType.ToString()}, NetworkType: {data.NetworkType.ToString()}.");
            }
        }

        void UnsubscribeFromConnectionRequests() {
            var interf = EpicHelper.Interface.GetP2PInterface();

            if (_connectionNotificationId != 0)
            {
                interf.RemoveNotifyPeerConnectionRequest(_connectionNotificationId);
                _connectionNotificationId = 0;
            }

            if (_disconnectNotificationId != 0)
            {
                interf.RemoveNotifyPeerConnectionClosed(_disconnectNotificationId);
                _disconnectNotificationId = 0;
            }

            if (_interruptConnectionNotificationId != 0)
            {
                interf.RemoveNotifyPeerConnectionInterrupted(_interruptConnectionNotificationId);
                _interruptConnectionNotificationId = 0;
            }

            if (_establishedConnectionNotificationId != 0)
            {
                interf.RemoveNotifyPeerConnectionEstablished(_establishedConnectionNotificationId);
                _establishedConnectionNotificationId = 0;
            }
        }

        public override NetworkUserInfo CreateNetworkUserInfo(bool local) {
            return new NetworkUserInfoEpic(local);
        }

        /// <summary>
        /// Creates a guest entry under the local product user id with the lowest free guest bit,
        /// adds the matching local player through PlayerManager, then syncs the local member's
        /// entries.
        /// </summary>
        public override NetworkUserInfo AddLocalGuest(SyrirenInputType input, ulong handle) {
            var info = (NetworkUserInfoEpic)base.AddLocalGuest(input, handle);
            info.UserID = EpicHelper.LocalUserId;
            info.Guest = GetFirstAvailableGuestForMember(info);
            PlayerManager.Singleton.AddPlayer(input, handle, true);
            SyncPlayerMembers(EpicHelper.LocalUserId);
            return info;
        }

        /// <summary>
        /// Adds an entry only when none exists with the same product user id and an overlapping
        /// guest bit. A duplicate returns true, so callers such as SyncPlayerMembers count it as
        /// success. New entries start with NeedsSync false and a fresh timeout, and SLOTS is
        /// updated.
        /// </summary>
        protected override bool AddMember(NetworkUserInfo user) {
            if (GetUserInfoByProductUserID(((NetworkUserInfoEpic)user).UserID, user.Guest) == null) {
                bool ret = base.AddMember(user);
                user.NeedsSync = false;
                UpdateLobbyPlayerCount();
                user.ResetTimeout();
                return ret;
            }
            return true;
        }

        protected override void SendPackets() {
            base.SendPackets();
        }

        /// <summary>
        /// Sends on channel 0: reliable packets as reliable-ordered, others as
        /// unreliable-unordered. Delayed delivery is allowed, so the SDK may hold a packet while
        /// the connection is still opening. The socket is the one recorded when the peer's
        /// connection was established, or the default GAME socket if none was recorded.
        /// </summary>
        protected override void SendPacketTo(NetworkUserInfo member, Packet packet, bool reliable) {
            base.SendPacketTo(member, packet, reliable);
            if (member != null) {
                NetworkUserInfoEpic target = member as NetworkUserInfoEpic;
                if (target != null) {
                    var interf = EpicHelper.Interface.GetP2PInterface();
                    var options = new Epic.OnlineServices.P2P.SendPacketOptions {
                        AllowDelayedDelivery = true,
                        Channel = 0,
                        Data = new ArraySegment<byte>(packet.Payload),
                        LocalUserId = EpicHelper.LocalUserId,
                        Reliability = reliable ? Epic.OnlineServices.P2P.PacketReliability.ReliableOrdered : Epic.OnlineServices.P2P.PacketReliability.UnreliableUnordered,
                        RemoteUserId = target.UserID,
                        SocketId = target.SocketId != null ? target.SocketId.Value : _socket
                    };

                    interf.SendPacket(ref options);
                }
            }
        }

        /// <summary>
        /// Acts only on updates for the current lobby. It reads MAXMB into _maxPlayers and LOCKED
        /// through the stored details handle.
        /// </summary>
        void OnLobbyUpdateReceived(ref Epic.OnlineServices.Lobby.LobbyUpdateReceivedCallbackInfo data) {
            if (data.LobbyId == _currentLobbyId) {
                Epic.OnlineServices.Lobby.Attribute? maxPlayersAttrib = GetLobbyAttribute(_currentLobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                if (maxPlayersAttrib.HasValue) {
                    _maxPlayers = (uint)maxPlayersAttrib.Value.Data.Value.Value.AsInt64.Value;
                }

                bool locked = false;
                Epic.OnlineServices.Lobby.Attribute? lockedAttrib = GetLobbyAttribute(_currentLobbyDetails, LOCKED_ATTRIBUTE_KEY);
                if (lockedAttrib.HasValue) locked = lockedAttrib.Value.Data.Value.Value.AsBool.Value;
                // Applies a lock change made elsewhere (by the host) through the same path as a
                // local change. The host keeps its own lock, which its earlier updates may not
                // show yet.
                if (!IsHost && locked != LobbyLocked) ChangeLobbyLocked(locked);
            }
        }

        /// <summary>
        /// A member's attributes changed, so that member's guest entries, channel and platform are
        /// synced again and any new names are cached.
        /// </summary>
        void OnMemberUpdateReceived(ref Epic.OnlineServices.Lobby.LobbyMemberUpdateReceivedCallbackInfo data) {
            SyncPlayerMembers(data.TargetUserId);
            ParseLobbyNames(_currentLobbyDetails);
        }

        /// <summary>
        /// Makes the member list match a member's GUESTS bitmask: entries whose bit is no longer
        /// set are removed, and a bit with no entry gets a new one. If AddMember fails, the method
        /// returns false, which JustEnteredLobby reports as a full lobby. Example: GUESTS 3 with
        /// entries for bits 1 and 4 keeps 1, removes 4 and adds 2. Every entry is cast to
        /// NetworkUserInfoEpic.
        /// </summary>
        bool SyncPlayerMembers(Epic.OnlineServices.ProductUserId member) {
            Epic.OnlineServices.Lobby.Attribute? guestsAttrib = GetLobbyMemberAttribute(_currentLobbyDetails, member, GUESTS_ATTRIBUTE_KEY);
            if (guestsAttrib.HasValue) {
                GuestID guests = (GuestID)guestsAttrib.Value.Data.Value.Value.AsInt64.Value;
                // See how many guests we have that match this member
                for (int i = (int)GetMemberCount() - 1; i >= 0; --i) {
                    NetworkUserInfo info = GetMemberInfo((uint)i);
                    if (info != null && ((NetworkUserInfoEpic)info).UserID == member) {
                        // Each kept entry clears its bit, so only bits without an entry remain for
                        // the loop below.
                        if ((info.Guest & guests) != 0) {
                            guests = (GuestID)((int)guests & ~(int)info.Guest);
                        }
                        else {
                            RemoveMember(info);
                        }
                    }
                }

                if (guests != GuestID.None) {
                    bool isLocalMember = EpicHelper.LocalUserId == member;
                    foreach (GuestID guest in Enum.GetValues(typeof(GuestID))) {
                        if ((guests & guest) != 0) {
                            NetworkUserInfoEpic info = new NetworkUserInfoEpic(isLocalMember) { 
                                UserID = member, 
                                Guest = guest,
                                Platform = Platforms.Invalid
                            };

                            if (!AddMember(info)) {
                                return false;
                            }
                        }
                    }
                }
            }

            // Channel and platform are not read back from the lobby for the local user; only
            // remote members get them copied onto all their entries.
            if (member != EpicHelper.LocalUserId) {
                Epic.OnlineServices.Lobby.Attribute? channelAttrib = GetLobbyMemberAttribute(_currentLobbyDetails, member, CHANNEL_ATTRIBUTE_KEY);

                Epic.OnlineServices.Lobby.Attribute? platformAttrib = GetLobbyMemberAttribute(_currentLobbyDetails, member, PLATFORM_ATTRIBUTE_KEY);

                for (int i = (int)GetMemberCount() - 1; i >= 0; --i) {
                    NetworkUserInfo info = GetMemberInfo((uint)i);
                    if (info != null && ((NetworkUserInfoEpic)info).UserID == member) {
                        if (channelAttrib.HasValue) {
                            info.Channel = (byte)channelAttrib.Value.Data.Value.Value.AsInt64.Value;
                        }

                        if (platformAttrib.HasValue) {
                            info.Platform = (Platforms)platformAttrib.Value.Data.Value.Value.AsInt64.Value;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For the local user, a kick or disconnect shows a popup and leaves, and Closed is
        /// ignored; other local statuses fall through. For every member, Joined syncs that member's
        /// entries. Left, Disconnected and Kicked remove all of its entries, and Promoted moves the
        /// host role.
        /// </summary>
        void OnMemberStatusReceived(ref Epic.OnlineServices.Lobby.LobbyMemberStatusReceivedCallbackInfo data) {
            if (data.TargetUserId == EpicHelper.LocalUserId) {
                switch (data.CurrentStatus) {
                    case Epic.OnlineServices.Lobby.LobbyMemberStatus.Kicked:
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkKickedFromGame"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                        Disconnect();
                        return;
                    case Epic.OnlineServices.Lobby.LobbyMemberStatus.Disconnected:
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkDisconnected"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                        Disconnect();
                        return;
                    case Epic.OnlineServices.Lobby.LobbyMemberStatus.Closed:
                        return;
                }
            }

            switch (data.CurrentStatus) {
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Joined: {
                        SyncPlayerMembers(data.TargetUserId);
                        break;
                    }
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Left:
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Disconnected:
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Kicked: {
                        NetworkUserInfo member = GetUserInfoByProductUserID(data.TargetUserId);
                        while (member != null) {
                            // Remove all members with this productid
                            RemoveMember(member);
                            member = GetUserInfoByProductUserID(data.TargetUserId);
                        }
                        break;
                    }
                // A user who loses the host role drops pending kicks, since only the host sends
                // them. A new host rewrites the lobby PLATFORM and NAME attributes with its own
                // values, NAME as the plain local name.
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Promoted: {
                        bool wasHost = _isHost;
                        _isHost = data.TargetUserId == EpicHelper.LocalUserId;
                        if (wasHost && !IsHost) {
                            _usersToKick.Clear();
                        }


                        Host = GetUserInfoByProductUserID(data.TargetUserId, GuestID.Main);
                        if (IsHost) {
                            UpdateLobbyExtraInfo(PLATFORM_ATTRIBUTE_KEY, (int)PlatformsExtraInfo.GetCurrentPlatform());
                            UpdateLobbyExtraInfo(MEMBERNAME_ATTRIBUTE_KEY, GetLocalName());
                        }
                        HostJustChanged = true;
                        break;
                    }
                case Epic.OnlineServices.Lobby.LobbyMemberStatus.Closed:
                    break;

            }
        }

        /// <summary>
        /// Keeps SLOTS current. Removing a local entry also marks the GUESTS mask for Tick to
        /// republish.
        /// </summary>
        public override void RemoveMember(NetworkUserInfo user) {
            base.RemoveMember(user);
            UpdateLobbyPlayerCount();
            if (user.IsLocal) _playerGuestsDirty = true;
        }

        /// <summary>
        /// Collects the guest bits already used by entries with the member's product user id. It
        /// then returns, in enum order, the first GuestID value that overlaps All, is not All
        /// itself and is still unused, or None when every one is taken. Example: with bits 1 and 2
        /// used, the next such value is returned, such as 4 if it is declared next.
        /// </summary>
        public GuestID GetFirstAvailableGuestForMember(NetworkUserInfoEpic member) {
            GuestID guests = GuestID.None;
            for (uint i = 0; i < GetMemberCount(); ++i) {
                NetworkUserInfo info = GetMemberInfo(i);
                if (((NetworkUserInfoEpic)info).UserID == member.UserID) guests |= info.Guest;
            }

            foreach (GuestID guest in Enum.GetValues(typeof(GuestID))) {
                if (guest != GuestID.All && (guest & GuestID.All) != 0) {
                    if ((guests & guest) == 0) {
                        return guest;
                    }
                }
            }
            return GuestID.None;
        }

        /// <summary>
        /// The player id is ignored; connecting only needs the Epic platform interface to exist.
        /// </summary>
        public override bool CanConnect(int i_playerId) {
            return EpicHelper.Interface != null;
        }

        void SetJoinInfoCompleted(ref Epic.OnlineServices.Presence.SetPresenceCallbackInfo data) {
            if (data.ResultCode != Epic.OnlineServices.Result.Success) {
                _log.Error("Failed to set join info presence. Result: " + data.ResultCode);
                return;
            }
        }

        /// <summary>
        /// Brings Friends in line with the Epic friends list: Epic entries still listed are kept,
        /// new friends are added with FriendID and EpicAccount, and former ones removed. Non-Epic
        /// friends are untouched. With new ids, FriendUserIdsReceived finishes the refresh; without
        /// any, it ends here. A failed query leaves the timestamp unchanged, so the next
        /// FetchFriends tries again.
        /// </summary>
        void FriendsListReceived(ref Epic.OnlineServices.Friends.QueryFriendsCallbackInfo info) {
            if (info.ResultCode == Epic.OnlineServices.Result.Success) {

                // Starts as every Epic friend; each one found in the fresh list is taken out,
                // leaving only former friends.
                List<NetworkUserInfoEpic> notFriend = new List<NetworkUserInfoEpic>();
                for (int i = Friends.Count - 1; i >= 0; --i) {
                    if (Friends[i] is NetworkUserInfoEpic) notFriend.Add((NetworkUserInfoEpic)Friends[i]);
                }

                Epic.OnlineServices.Platform.PlatformInterface interf = EpicHelper.Interface;

                Epic.OnlineServices.Friends.GetFriendsCountOptions countOptions = new() {
                    LocalUserId = EpicHelper.EpicUserId
                };

                int friendsCount = interf.GetFriendsInterface().GetFriendsCount(ref countOptions);

                List<Epic.OnlineServices.Utf8String> idList = new List<Epic.OnlineServices.Utf8String>(friendsCount);

                for (int i = 0; i < friendsCount; ++i) {
                    Epic.OnlineServices.Friends.FriendsInterface friendsInterface = interf.GetFriendsInterface();

                    Epic.OnlineServices.Friends.GetFriendAtIndexOptions getFriendOptions = new() { 
                        LocalUserId = EpicHelper.EpicUserId,
                        Index = i
                    };

                    Epic.OnlineServices.EpicAccountId epicId = friendsInterface.GetFriendAtIndex(ref getFriendOptions);

                    bool found = false;
                    for (int j = notFriend.Count - 1; j >= 0 && !found; --j) {
                        if (notFriend[j].EpicAccount == epicId) {
                            found = true;
                            notFriend.RemoveAt(j);
                        }
                    }

                    if (!found) {
                        epicId.ToString(out Epic.OnlineServices.Utf8String id);
                        idList.Add(id);

                        NetworkUserInfoEpic epicFriend = new NetworkUserInfoEpic(false) { 
                            FriendID = (string)id,
                            EpicAccount = epicId
                        };
                        Friends.Add(epicFriend);
                    }
                }

                foreach (NetworkUserInfoEpic formerFriend in notFriend)
                    Friends.Remove(formerFriend);

                if (idList.Count > 0) {
                    Epic.OnlineServices.Connect.QueryExternalAccountMappingsOptions queryOptions = new() { 
                        LocalUserId = EpicHelper.LocalUserId,
                        AccountIdType = Epic.OnlineServices.ExternalAccountType.Epic,
                        ExternalAccountIds = idList.ToArray() };

                    EpicHelper.Interface.GetConnectInterface().QueryExternalAccountMappings(ref queryOptions, null, FriendUserIdsReceived);
                } else {
                    _lastFriendsListUpdate = DateTime.Now;
                    _refreshingFriendsList = false;
                }
            }
            else {
                _refreshingFriendsList = false;
            }
        }

        /// <summary>
        /// Clears the pending kick whatever the result, so a kick that failed can be sent again by
        /// the timeout scan. NotFound means the target is already gone, so its entry is removed
        /// here.
        /// </summary>
        void OnKickMember(ref Epic.OnlineServices.Lobby.KickMemberCallbackInfo data) {
            if (data.ResultCode != Epic.OnlineServices.Result.Success) {
                _log.Error($"Could not KickMember. Error code: {data.ResultCode}");
            }

            NetworkUserInfo user = data.ClientData as NetworkUserInfo;
            _usersToKick.Remove(user);

            if (data.ResultCode == Epic.OnlineServices.Result.NotFound) {
                RemoveMember(user);
            }
        }

        /// <summary>
        /// Maps the FriendID of every Epic friend, not only the new ones, to a product user id and
        /// queues it for a display-name lookup. The timestamp is set even when the mapping query
        /// failed, so the next refresh waits the full ten minutes.
        /// </summary>
        void FriendUserIdsReceived(ref Epic.OnlineServices.Connect.QueryExternalAccountMappingsCallbackInfo info) {
            if (info.ResultCode == Epic.OnlineServices.Result.Success)
            {
                var epicHelper = EpicHelper.Interface.GetConnectInterface();

                for (int i = 0; i < NetworkManagerBase.Singleton.Friends.Count; ++i) {
                    if (NetworkManagerBase.Singleton.Friends[i] is NetworkUserInfoEpic) {
                        NetworkUserInfoEpic epicFriend = (NetworkUserInfoEpic)NetworkManagerBase.Singleton.Friends[i];
                        Epic.OnlineServices.Connect.GetExternalAccountMappingsOptions mappingsOptions = new() {
                            AccountIdType = Epic.OnlineServices.ExternalAccountType.Epic,
                            LocalUserId = EpicHelper.LocalUserId,
                            TargetExternalUserId = epicFriend.FriendID
                        };

                        epicFriend.UserID = epicHelper.GetExternalAccountMapping(ref mappingsOptions);
                        lock (_userInfoRequestsLock) {
                            if (!_userInfoRequests.Contains(epicFriend.UserID)) {
                                _userInfoRequests.Add(epicFriend.UserID);
                            }
                        }
                    }
                }
            }
            _lastFriendsListUpdate = DateTime.Now;
            _refreshingFriendsList = false;
        }

        public int GetFriendsCount() {
            return Friends.Count;
        }

        /// <summary>
        /// An index past the end returns null; a negative index is not checked and throws from the
        /// list indexer.
        /// </summary>
        public NetworkUserInfo GetFriend(int index) {
            if (index >= Friends.Count) return null;
            return Friends[index];
        }

        /// <summary>
        /// Returns the first Epic friend with this product user id, or null. Friends get their
        /// product user id only in FriendUserIdsReceived, so before that no match is found.
        /// </summary>
        public NetworkUserInfo GetFriend(Epic.OnlineServices.ProductUserId userId) {
            foreach (var user in Friends) {
                if (user is NetworkUserInfoEpic && ((NetworkUserInfoEpic)user).UserID == userId) return user;
            }

            return null;
        }
    }
}
