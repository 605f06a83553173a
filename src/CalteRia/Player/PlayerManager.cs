/*
 * Keeps the list of local and network players for the session as a lazily created singleton.
 * Before first use, the save, local controller and network controller types must be set through
 * the static setters, because Init and AddPlayer create instances from them. Each frame, Tick
 * calls UpdatePlayers, which ticks players and their controllers, attaches network user info,
 * removes network players who have left, adds players for new remote users and sends saves. Tick
 * then applies a deferred ready-up and, once every player has NetInfo, sends ID-sync and
 * player-info packets. On the host, player IDs are the lowest free values and are written out by
 * WritePacket. Clients take their IDs from the mapping that ReadPacket rebuilds. The message
 * handlers only set flags, and the tick acts on those flags later.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Input;
using CalteRia.Messaging;
using CalteRia.Networking;
using CalteRia.Save;
using CalteRia.Utilities;
using System;
using System.Collections.Generic;

namespace CalteRia.Player
{
    public class PlayerManager : SyrirenObject
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// AddPlayer creates this type with the arguments (inputType, id, controller, save), so any
        /// replacement type needs a constructor with that shape.
        /// </summary>
        public static Type PlayerInfoType { get; set; } = typeof(PlayerInfo);
        public static Type DebugControllerType { get; set; } = null;
        /// <summary>
        /// Init creates one instance per save slot, and AddPlayer creates one for each remote
        /// player. Both pass a single index or ID argument.
        /// </summary>
        private static Type _saveType = null;


        static Type networkControllerType = null;
        static Type localControllerType = null;


        public bool CollisionVisible
        {
            get => false;
            set
            {
            }
        }


        /// <summary>
        /// Creates the instance and runs Init on first access. Uninit clears the field, so the next
        /// access builds and initialises a fresh manager.
        /// </summary>
        public static PlayerManager Singleton
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new PlayerManager();
                    singleton.Init();
                }
                return singleton;
            }
        }

        static PlayerManager singleton = null;

        private static object _playermutex = new object();
        private bool _sendSave = false;
        /// <summary>
        /// Mapping of network unique ID to player ID.
        /// </summary>
        private Dictionary<int, byte> _playerNetSync = new Dictionary<int, byte>();
        /// <summary>
        /// AddPlayer and RemovePlayer change this list under _playermutex.
        /// </summary>
        private List<PlayerInfo> _playerInfo = new List<PlayerInfo>();

        //Networking
        private bool synched = false;

        /// <summary>
        /// The host always reports true. Setting false empties _playerNetSync, so FindAvailableID
        /// stops reusing IDs from the previous host mapping.
        /// </summary>
        public bool Synched { get => NetworkManagerBase.Singleton.IsHost || synched;
            set
            {
                synched = value;
                if (!value)
                {
                    _playerNetSync.Clear();
                }
            }
        }

        /// <summary>
        /// Countdown in seconds between repeated REQUEST_SAVE packets while a remote save is still
        /// unloaded. It resets to 3 after each send.
        /// </summary>
        private float delayRequestSave = 3.0f;

        /// <summary>
        /// Limits AddPlayer to a single REQUEST_SAVE packet per tick; Tick clears it after
        /// UpdatePlayers.
        /// </summary>
        private bool requestedSave = false;

        /// <summary>
        /// True only when every player has NetInfo. With no players at all it returns true.
        /// </summary>
        public bool ReadyForOnline
        {
            get
            {
                foreach(var player in Players)
                {
                    if (player.NetInfo == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public static Type SaveGameType { set => _saveType = value; }

        public static Type LocalControllerType
        {
            set
            {
                localControllerType = value;
            }
        }

        public static Type NetworkControllerType
        {
            set
            {
                networkControllerType = value;
            }
        }

        private bool needToSendNewSync = false;

        private float delayRequestSync = 0;

        private int syncAttempts = 0;

        public List<PlayerInfo> Players => _playerInfo;

        /// <summary>
        /// When connected and the host member is known, this returns the player whose NetInfo
        /// matches the host's unique ID. In every other case it falls back to LocalHostPlayer.
        /// </summary>
        public PlayerInfo NetworkedHostPlayer
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    if (NetworkManagerBase.Singleton.Host != null)
                    {
                        PlayerInfo hostPlayer = PlayerManager.Singleton.GetPlayerByNetInfo(NetworkManagerBase.Singleton.Host.GetUniqueID());
                        if (hostPlayer != null)
                        {
                            return hostPlayer;
                        }
                    }
                }
                return LocalHostPlayer;
            }
        }

        /// <summary>
        /// Returns the first local player in list order, or null when there is none.
        /// </summary>
        public PlayerInfo LocalHostPlayer
        {
            get
            {
                foreach (PlayerInfo player in Players)
                {
                    if (player.IsLocalPlayer)
                    {
                        return player;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Subscribes to these two messages so that ProcessMessage receives them.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)MessageType.RequestPlayerSync);
            LinkMessage((int)MessageType.RequestNetworkSave);
        }

        /// <summary>
        /// Matches on both input type and handle and returns at the first hit, without taking
        /// _playermutex.
        /// </summary>
        public bool ControllerAlreadyUsed(SyrirenInputType inputType, ulong handle)
        {
            foreach (var user in Players)
            {
                if (user.Controller != null && user.Controller.GetControllerType() == inputType && user.Controller.InputHandle == handle)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts from GuestID.Main and ORs in the Guest flags of every local player that has
        /// NetInfo.
        /// </summary>
        public GuestID GetLocalGuests()
        {
            var guest = GuestID.Main;
            foreach (PlayerInfo info in Players)
            {
                if(info.IsLocalPlayer && info.NetInfo != null)
                {
                    guest |= info.NetInfo.Guest;
                }
            }

            return guest;
        }

        /// <summary>
        /// GuestID.None yields nothing. Otherwise it yields each player's NetInfo whose Guest flags
        /// overlap the given mask.
        /// </summary>
        public IEnumerable<NetworkUserInfo> GetNetworkUsersByGuestID(GuestID guestID)
        {
            if(guestID == GuestID.None)
            {
                yield break;
            }

            foreach (PlayerInfo info in Players)
            {
                if ((info.NetInfo.Guest & guestID) != GuestID.None)
                {
                    yield return info.NetInfo;
                }
            }
        }

        /// <summary>
        /// Players that share a save object add it only once, and saves keep first-seen order.
        /// </summary>
        public List<T> GetUniquePlayerSaves<T>()
        {
            List<T> saveFiles = new List<T>();

            foreach (PlayerInfo player in Players)
            {
                if (player.Save != null && player.Save is T saveFile && !saveFiles.Contains(saveFile))
                {
                    saveFiles.Add(saveFile);
                }
            }

            return saveFiles;
        }

        /// <summary>
        /// Walks the network members in index order and returns the first whose IsLocal equals
        /// local and whose unique ID no player holds yet. It returns null when no such member
        /// exists. A player without NetInfo triggers Assert.Throw during the scan.
        /// </summary>
        private NetworkUserInfo GetAvailableNetworkUser(bool local)
        {
            uint count = NetworkManagerBase.Singleton.GetMemberCount();
            for (uint i = 0; i < count; i++)
            {
                NetworkUserInfo user = NetworkManagerBase.Singleton.GetMemberInfo(i);
                if (user != null && user.IsLocal == local)
                {
                    bool inUse = false;
                    foreach (PlayerInfo player in Players)
                    {
                        if (player.NetInfo == null)
                        {
                            Assert.Throw(player.NetInfo != null, "No NetInfo");
                        }
                        else
                        {
                            int thisUniqueID = player.NetInfo.GetUniqueID();
                            int thatUniqueID = user.GetUniqueID();
                            if (thisUniqueID == thatUniqueID)
                            {
                                inUse = true;
                            }
                        }
                    }
                    if (!inUse)
                    {
                        return user;
                    }
                }
            }

            return null;
        }

        public void JoinNetworkGame()
        {
            // Pending network messages are destroyed before each player performs its own join.
            MessageSystem.Singleton.SendMessage(null, (int)MessageType.DestroyNetworkMessages);
            foreach (PlayerInfo playerInfo in Players)
            {
                playerInfo.JoinNetworkGame();
            }
        }

        /// <summary>
        /// Writes save and settings packets for each local player. It returns at the first local
        /// player with no save, which leaves _sendSave set so a later connected tick tries again.
        /// </summary>
        private void SendSave()
        {
            foreach (PlayerInfo playerInfo in Players)
            {
                if (playerInfo.IsLocalPlayer)
                {
                    if(playerInfo.Save == null)
                    {
                        return;
                    }

                    if (EngineSettings.Singleton.HasOnlineMultiplayer)
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.SEND_SAVE, playerInfo, true, null);
                        NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.SEND_PLAYER_SETTINGS, playerInfo, true, null);
                    }
                }
            }

            _sendSave = false;
        }

        public PlayerInfo AddPlayer(SyrirenInputType inputType, ulong handle, bool authorized = false)
        {
            PlayerSave player = null;
            bool isLocal = inputType != SyrirenInputType.Network;

            //Check if we're requesting a new player. If so, then request to host.
            if (isLocal && !authorized && LocalHostPlayer != null)
            {
                // A non-host client that already has a local host does not add the new local
                // player itself. It sends a guest-join request when allowed and returns null
                // either way. Passing authorized=true skips this branch.
                var netMan = NetworkManagerBase.Singleton;
                if (netMan.IsConnected && !netMan.IsHost)
                {
                    if (EngineSettings.Singleton.HasOnlineMultiplayer && PacketRequestGuestJoin.CanRequestJoin())
                    {
                        netMan.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.REQUEST_GUEST_JOIN
                            , new PacketRequestGuestJoin.RequestJoinInfo(inputType, handle, PacketRequestGuestJoin.GuestRequestType.Join), true, netMan.Host);
                    }
                    return null;
                }
            }

            // On a connected host with no free local member, a local guest is added through the
            // network manager. The method then returns whichever player GetPlayerByNetInfo finds
            // for that user.
            NetworkUserInfo user = GetAvailableNetworkUser(isLocal);
            if(user == null && isLocal)
            {
                if(isLocal)
                {
                    if(NetworkManagerBase.Singleton.IsHost && NetworkManagerBase.Singleton.IsConnected)
                    {
                        user = NetworkManagerBase.Singleton.AddLocalGuest(inputType, handle);

                        return GetPlayerByNetInfo(user.GetUniqueID());
                    }
                }
            }

            byte id = FindAvailableID(user);
            MainController controller = null;

            // Debug input uses DebugControllerType when it is set. Every other input uses the
            // local or network controller type, so the matching type must have been assigned
            // first.
            if (inputType == SyrirenInputType.Debug && DebugControllerType != null)
            {
                controller = (MainController)Activator.CreateInstance(DebugControllerType);
            }
            else
            {
                controller = (MainController)Activator.CreateInstance((isLocal) ? localControllerType : networkControllerType);
            }
            controller.Reset();
            controller.SetInputType(inputType, handle);

            if (isLocal)
            {
                // When saves are shared per account, every local player uses save 0. Otherwise the
                // save index follows the player ID, so player 2 gets save 2.
                int saveID = 0;
                if (!EngineSettings.Singleton.ShareSavePerAccount)
                {
                    saveID = id; // If saves are not shared per account, the save is assigned to the player ID.
                }

                player = SaveSystemBase.Singleton.GetSaveOfType<PlayerSave>(saveID);
            }
            else
            {
                // A remote player gets a new save instance from _saveType, marked as not local,
                // instead of one of the slots registered in Init.
                player = (PlayerSave)Activator.CreateInstance(_saveType, id);
                player.IsLocal = false;
            }

            // At this point nothing has been added to the list and no message has been sent, so
            // returning null leaves the state unchanged.
            if (player == null)
            {
                return null;
            }


            // A remote player's save is flagged to load and is never written locally. Only the
            // first remote player added in a tick sends REQUEST_SAVE.
            if (!isLocal)
            {
                player.RequestLoad = true;
                player.SaveDisabled = true;
                if (!requestedSave)
                {
                    if (EngineSettings.Singleton.HasOnlineMultiplayer)
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.REQUEST_SAVE, new PacketMessageInfo(null, null, 1, null), true, null);
                    }
                    requestedSave = true;
                }
            }

            PlayerInfo playerInfo = (PlayerInfo)Activator.CreateInstance(PlayerInfoType, inputType, id, controller, player);
            playerInfo.NetInfo = user;
            
            if (isLocal)
            {
                // Local players are marked ready for the current context as soon as they join.
                playerInfo.SetReady(ContextManager.Singleton.CurrentContextNameStripped);
            }

            // This runs before the player is added to the list, so the sharing check in
            // MarkSaveUsed only sees the other players.
            MarkSaveUsed(player, playerInfo, true);

            playerInfo.Reset();

            lock (_playermutex)
            {
                _playerInfo.Add(playerInfo);
            }

            // PlayerJoined is sent only after the player is in the list, so handlers can already
            // find them.
            MessageSystem.Singleton.SendMessage(null, (int)MessageType.PlayerJoined, new PlayerMessageExtraInfo() { PlayerInfo = playerInfo });

            return playerInfo;
        }

        /// <summary>
        /// Removes every local player except LocalHostPlayer. After each removal the scan restarts
        /// from the end, because indices shift. For example, [host, guestA, remote, guestB] ends as
        /// [host, remote].
        /// </summary>
        public void RemoveLocalGuests()
        {
            int idx = Players.Count - 1;
            while(idx >= 0)
            {
                if(Players[idx].IsLocalPlayer && Players[idx] != LocalHostPlayer)
                {
                    // RemovePlayer takes a player ID, so the player's own ID is passed.
                    RemovePlayer(Players[idx].PlayerID);
                    idx = Players.Count - 1;
                    continue;
                }

                idx--;
            }
        }


        /// <summary>
        /// Reads under the lock and returns null when the index is past the end.
        /// </summary>
        public PlayerInfo GetPlayer(int index)
        {
            PlayerInfo chosen = null;

            lock (_playermutex)
            {
                if (index < Players.Count)
                {
                    chosen = Players[index];
                }
            }
            return chosen;
        }

        public int GetPlayerCount()
        {
            int count = 0;
            lock (_playermutex)
            {
                count = Players.Count;
            }

            return count;
        }

        public PlayerInfo GetPlayerByID(int i_playerID)
        {
            foreach (PlayerInfo player in Players)
            {
                if (player.PlayerID == i_playerID)
                {
                    return player;
                }
            }

            return null;
        }

        public bool HasNetworkPlayers()
        {
            for (int idx = 0; idx < Players.Count; idx++)
            {
                if (Players[idx].IsNetworkPlayer)
                {
                    return true;
                }
            }

            return false;
        }

        public PlayerInfo GetPlayerByNetInfo(int netInfoUniqueID)
        {
            foreach (PlayerInfo player in Players)
            {
                if (player.NetInfo != null && netInfoUniqueID == player.NetInfo.GetUniqueID())
                {
                    return player;
                }
            }

            return null;
        }

        public uint GetLocalPlayerCount()
        {
            uint count = 0;
            foreach (PlayerInfo player in Players)
            {
                if(player.IsLocalPlayer)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// This is a fixed limit of 6 and does not depend on any settings.
        /// </summary>
        public int GetMaxLocalPlayers()
        {
            return 6;
        }

        public uint GetTotalGuestCount()
        {
            uint count = 0;

            foreach (PlayerInfo player in Players)
            {
                if(player.NetInfo != null && player.NetInfo.IsGuest)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Only sets flags here; SendSave and Tick do the actual work. RequestPlayerSync is ignored
        /// unless this side is the host and already synched.
        /// </summary>
        public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            MessageType msg = (MessageType)messageType;
            switch (msg)
            {
                case MessageType.RequestNetworkSave:
                    {
                        _sendSave = true;
                    }
                    break;

                case MessageType.RequestPlayerSync:
                    {
                        if (NetworkManagerBase.Singleton.IsHost && Synched)
                        {
                            needToSendNewSync = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A connected client reuses the ID the host assigned to this user, if one is known.
        /// Otherwise it picks the lowest ID no player holds, so existing IDs {0, 1, 3} give 2.
        /// </summary>
        private byte FindAvailableID(NetworkUserInfo userInfo)
        {
            //We trust the host in this case.
            if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost && 
                userInfo != null && _playerNetSync.ContainsKey(userInfo.GetUniqueID()))
            {
                return _playerNetSync[userInfo.GetUniqueID()];
            }

            byte availableID = 0;
            bool unavailable = true;
            while (unavailable)
            {
                unavailable = false;
                for (int idx = 0; idx < Players.Count && !unavailable; idx++)
                {
                    if (Players[idx].PlayerID == availableID)
                    {
                        unavailable = true;
                    }
                }
                if (unavailable)
                {
                    availableID += 1;
                }
            }

            return availableID;
        }

        /// <summary>
        /// Runs under the lock and removes only the first player found with this ID. PlayerRemoved
        /// is sent before Dispose, so handlers still see a live player. A local player's save is
        /// flagged for saving and then released.
        /// </summary>
        public void RemovePlayer(int playerID)
        {
            lock (_playermutex)
            {
                for (int idx = Players.Count - 1; idx >= 0; idx--)
                {
                    PlayerInfo player = Players[idx];
                    if (player.PlayerID == playerID)
                    {
                        MessageSystem.Singleton.SendMessage(null, (int)MessageType.PlayerRemoved, new PlayerMessageExtraInfo() { PlayerInfo = player });
                        if(player.IsLocalPlayer && player.Save != null)
                        {
                            player.Save.RequestSave = true;
                            MarkSaveUsed(player.Save, player, false);
                        }

                        if (player.NetInfo != null)
                        {
                            NetworkManagerBase.Singleton.RemoveMember(player.NetInfo);
                        }

                        player.Dispose();
                        _playerInfo.RemoveAt(idx);

                        return;
                    }
                }
            }
        }

        public void RestoreMarkSaveAsUsed()
        {
            foreach (PlayerInfo player in Players)
            {
                if (player.Save != null)
                {
                    player.Save.Used = true;
                }
            }
        }

        /// <summary>
        /// Changes the flags only when no other player holds the same save. used=true sets Used and
        /// clears SaveDisabled; used=false does the opposite.
        /// </summary>
        private void MarkSaveUsed(PlayerSave save, PlayerInfo user, bool used)
        {
            //First let's see if we have another player that might be using this same file.
            bool shared = false;
            foreach(PlayerInfo info in Players)
            {
                if(info != user)
                {
                    if(info.Save == save)
                    {
                        shared = true;
                    }
                }
            }

            if(!shared)
            {
                save.SaveDisabled = used == false;
                save.Used = used;
            }
        }

        /// <summary>
        /// Outside editor mode, registers one save per MaxPlayers slot, each built from _saveType
        /// with its slot index. _saveType must therefore be set before the first call to Singleton.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                for (int idx = 0; idx < EngineSettings.Singleton.MaxPlayers; idx++)
                {
                    SaveSystemBase.Singleton.AddSave((SaveBase)Activator.CreateInstance(_saveType, idx));
                }
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            singleton = null;
        }

        /// <summary>
        /// Clears the ready state of every player and, with online multiplayer enabled, sends
        /// READY_UP.
        /// </summary>
        public void ResetReady()
        {
            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                player.ResetReady();
            }

            if (EngineSettings.Singleton.HasOnlineMultiplayer)
            {
                NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.READY_UP, null, true, null);
            }
        }

        bool _doReadyUp = false;
        /// <summary>
        /// Only sets a flag; the next Tick marks the local players ready for the current context.
        /// </summary>
        public void ReadyUp()
        {
            _doReadyUp = true;
        }

        public void RemoveAllPlayers()
        {
            for (int idx = Players.Count - 1; idx >= 0; idx--)
            {
                RemovePlayer(_playerInfo[idx].PlayerID);
            }
        }

        /// <summary>
        /// On a connected client this is false for every player. Otherwise it gives the same answer
        /// as IsLocalHost.
        /// </summary>
        public bool IsHost(PlayerInfo i_playerInfo)
        {
            if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
            {
                return false;
            }
            return IsLocalHost(i_playerInfo);
        }

        /// <summary>
        /// True only when the given player is the first local player in the list.
        /// </summary>
        public bool IsLocalHost(PlayerInfo i_playerInfo)
        {
            for (int idx = 0; idx < Players.Count; idx++)
            {
                if (Players[idx].IsLocalPlayer)
                {
                    return Players[idx] == i_playerInfo;
                }
            }
            return false;
        }

        public PlayerInfo GetLocalHost()
        {
            for (int idx = 0; idx < Players.Count; idx++)
            {
                if (Players[idx].IsLocalPlayer)
                {
                    return Players[idx];
                }
            }

            return null;
        }

        public void ResetPlayers()
        {
            // Passes each player's own ID, so everyone is removed whatever the IDs are.
            for (int idx = _playerInfo.Count - 1; idx >= 0; idx--)
            {
                RemovePlayer(_playerInfo[idx].PlayerID);
            }
        }

        /// <summary>
        /// Works only offline, renumbering players by list position, so IDs [0, 3, 5] become [0, 1,
        /// 2].
        /// </summary>
        public void ResetPlayerIDs()
        {
            if (!NetworkManagerBase.Singleton.IsConnected)
            {
                for (int idx = _playerInfo.Count - 1; idx >= 0; idx--)
                {
                    _playerInfo[idx].ForcePlayerID((byte)idx);
                }
            }
        }

        public void Tick(float deltaTime)
        {
            UpdatePlayers(deltaTime);

            // Cleared after UpdatePlayers, so the next tick's AddPlayer calls can request a save
            // again.
            requestedSave = false;

            if (_doReadyUp)
            {
                string context = ContextManager.Singleton.CurrentContextNameStripped;
                foreach (PlayerInfo player in PlayerManager.Singleton.Players)
                {
                    if (player.IsLocalPlayer)
                    {
                        player.SetReady(context);
                    }
                }
                _doReadyUp = false;
            }

            // ID and player-info syncing waits until every player has NetInfo.
            if (PlayerManager.Singleton.ReadyForOnline)
            {
                // When a broadcast PLAYER_ID_SYNC goes out this tick, the per-player targeted ID
                // sync is skipped.
                bool firstSentSync = false;
                if (needToSendNewSync)
                {
                    if (EngineSettings.Singleton.HasOnlineMultiplayer)
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.PLAYER_ID_SYNC, null, true, null);
                    }
                    needToSendNewSync = false;
                    firstSentSync = true;
                }
                foreach (PlayerInfo player in Players)
                {
                    if (player.IsNetworkPlayer && player.NetInfo != null && player.NetInfo.NeedsSync)
                    {
                        // Guests get no PLAYER_INFO packet, but their NeedsSync flag is still
                        // cleared below.
                        if(!player.NetInfo.IsGuest)
                        {
                            NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.PLAYER_INFO, player.NetInfo, true, player.NetInfo);

                            if (!firstSentSync)
                            {
                                //This is needed once per client to ensure the client list is in the same order on all clients.
                                NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.PLAYER_ID_SYNC, null, true, player.NetInfo);
                            }
                        }

                        player.NetInfo.NeedsSync = false;
                    }
                }
            }
        }
        public void RenderDebug()
        {
        }

        /// <summary>
        /// Players are walked backward under the lock. Removals are collected into ids_to_remove
        /// and carried out after the loop, so the list is not changed mid-scan.
        /// </summary>
        private void UpdatePlayers(float deltaTime)
        {
            bool requestingSave = false;
            bool requestingSync = false;
            int networkPlayers = 0;
            int localPlayers = 0;

            List<byte> ids_to_remove = new List<byte>();

            lock (_playermutex)
            {
                for (int idx = Players.Count - 1; idx >= 0; idx--)
                {
                    if (Players[idx] != null)
                    {
                        Players[idx].Tick(deltaTime);

                        if (Players[idx].Controller != null)
                        {
                            Players[idx].Controller.Tick(deltaTime);
                        }

                        // Once connected, a player with no NetInfo is matched to a free network
                        // member of the same locality.
                        if (Players[idx].NetInfo == null && NetworkManagerBase.Singleton.IsConnected)
                        {
                            Players[idx].NetInfo = GetAvailableNetworkUser(Players[idx].IsLocalPlayer);
                        }

                        if (Players[idx].IsNetworkPlayer)
                        {
                            // A network player who has left is queued for removal, and the
                            // continue keeps them out of the counts.
                            if (!NetworkManagerBase.Singleton.IsPlayerStillInGame(Players[idx].NetInfo))
                            {
                                ids_to_remove.Add(Players[idx].PlayerID);
                                continue;
                            }

                            if (Players[idx].Save != null && !Players[idx].Save.Loaded)
                            {
                                requestingSave = true;
                            }
                            networkPlayers++;
                        }
                        else
                        {
                            localPlayers++;
                        }
                    }
                }
            }

            foreach(var id in ids_to_remove)
            {
                RemovePlayer(id);
            }

            // While any remote save is unloaded, REQUEST_SAVE is sent once every 3 seconds of
            // accumulated deltaTime.
            if (requestingSave)
            {
                delayRequestSave -= deltaTime;

                if (delayRequestSave <= 0.0f)
                {
                    if(EngineSettings.Singleton.HasOnlineMultiplayer)
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((int)PacketManager.SYRIREN_PACKET.REQUEST_SAVE, new PacketMessageInfo(null, null, 1, null), false, null);
                    }

                    delayRequestSave = 3.0f;
                }
            }

            if (NetworkManagerBase.Singleton.IsConnected)
            {
                uint userCount = NetworkManagerBase.Singleton.GetRemoteUserCount();
                // Adds one network player for each remote user beyond those counted. With 3 remote
                // users and 1 network player it calls AddPlayer twice, and any success triggers
                // SendSave.
                for (int idx = networkPlayers; idx < userCount; idx++)
                {
                    if (AddPlayer(SyrirenInputType.Network, 0) != null)
                    {
                        _sendSave = true;
                    }
                }

                if (_sendSave)
                {
                    SendSave();
                }
            }

            if (requestingSync)
            {
                delayRequestSync -= deltaTime;

                if (delayRequestSync <= 0)
                {
                    if (syncAttempts > 20) //~60 seconds
                    {
                        NetworkManagerBase.Singleton.Disconnect(false);
                        syncAttempts = 0;
                    }
                    else
                    {
                        syncAttempts += 1;
                        MessageSystem.Singleton.SendMessage(null, (int)MessageType.RequestNetworkSave, null, true);
                        delayRequestSync = 3.0f;
                    }
                }
            }
        }

        private ulong GetAvailablePlayerAccountID()
        {
            uint userCount = NetworkManagerBase.Singleton.GetRemoteUserCount();

            return 0;
        }

        public bool IsIDAlreadyInGame(int playerID)
        {
            foreach (PlayerInfo player in Players)
            {
                if (player.PlayerID == playerID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as ControllerAlreadyUsed, but it holds _playermutex while scanning.
        /// </summary>
        public bool IsControllerInUse(SyrirenInputType input, ulong handle)
        {
            //Check local
            bool inUse = false;
            lock (_playermutex)
            {
                foreach (PlayerInfo player in Players)
                {
                    if (player.Controller != null && player.Controller.GetControllerType() == input)
                    {
                        if (player.Controller.InputHandle == handle)
                        {
                            inUse = true;
                        }
                    }
                }
            }

            return inUse;
        }


        /// <summary>
        /// Only the host writes: a player count, then each player's ID and their NetInfo unique ID.
        /// This needs NetInfo on every player, and the layout must match the reads in ReadPacket.
        /// </summary>
        public void WritePacket(System.IO.BinaryWriter packetWriter)
        {
            if (NetworkManagerBase.Singleton.IsHost)
            {
                packetWriter.Write(Players.Count);
                foreach (PlayerInfo player in Players)
                {
                    packetWriter.Write(player.PlayerID);
                    packetWriter.Write(player.NetInfo.GetUniqueID());
                }
            }
        }

        /// <summary>
        /// Rebuilds _playerNetSync from the host's list and applies those IDs to matching players;
        /// Dictionary.Add throws if the same unique ID appears twice. Players with no NetInfo, or
        /// missing from the list, keep their current IDs. It then marks this side as synched and
        /// resets syncAttempts.
        /// </summary>
        public void ReadPacket(System.IO.BinaryReader packetReader)
        {
            _playerNetSync.Clear();
            int count = packetReader.ReadInt32();
            for (int idx = 0; idx < count; idx++)
            {
                byte playerID = packetReader.ReadByte();
                int uniqueID = packetReader.ReadInt32();

                _playerNetSync.Add(uniqueID, playerID);
            }

            foreach (PlayerInfo player in Players)
            {
                if (player.NetInfo == null)
                {
                    if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
                    {
                        log.Debug("User has no Net Info");
                    }
                    continue;
                }

                if (_playerNetSync.ContainsKey(player.NetInfo.GetUniqueID()))
                {
                    player.ForcePlayerID(_playerNetSync[player.NetInfo.GetUniqueID()]);
                }
                else
                {
                    if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
                    {
                        log.Debug($"User {player.NetInfo.DisplayName} is not in the received sync.");
                    }
                }
            }

            Synched = true;
            syncAttempts = 0;
        }
    }
}
