using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Player;
using CalteRia.Scene;
using CalteRia.Stages;
using CalteRia.Networking;
using Epic.OnlineServices;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.P2P;
using Epic.OnlineServices.Platform;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>The engine hosts; a second client of the Epic stand-in in this process is the guest.</summary>
    [Collection("Device")]
    public class NetworkTests
    {
        class Listener : GameObject2d
        {
            public int Heard;
            protected override void AddMessageLinks()
            {
                base.AddMessageLinks();
                LinkMessage((int)CalteRia.Messaging.MessageType.Custom + 7);
            }
            public override void ProcessMessage(SyrirenObject sender, int messageType, CalteRia.Messaging.MessageExtraInfo param) => Heard++;
        }

        /// <summary>
        /// A second client of the Epic stand-in in this process, signed in with its own Steam
        /// ticket: it joins the lobby that the engine hosts, as the engine's own guests do, or
        /// hosts one that the engine finds and joins.
        /// </summary>
        sealed class Peer : IDisposable
        {
            static readonly SocketId Game = new SocketId { SocketName = "GAME" };
            readonly PlatformInterface _platform;
            ProductUserId _id;
            Utf8String _lobbyId;

            Peer()
            {
                MenuTests.Setup();
                var options = new Options();
                _platform = PlatformInterface.Create(ref options);
                Frames(10);
                ContinuanceToken newUser = null;
                var connect = _platform.GetConnectInterface();
                var login = new LoginOptions { Credentials = new Credentials { Type = ExternalCredentialType.SteamSessionTicket, Token = Convert.ToHexString(Encoding.UTF8.GetBytes("76561198000000002:epiconlineservices:1")) } };
                connect.Login(ref login, null, (ref LoginCallbackInfo info) => { newUser = info.ContinuanceToken; _id = info.LocalUserId; });
                Frames(2);
                if (_id == null)
                {
                    var create = new CreateUserOptions { ContinuanceToken = newUser };
                    connect.CreateUser(ref create, null, (ref CreateUserCallbackInfo info) => _id = info.LocalUserId);
                    Frames(2);
                }
            }

            /// <summary>The engine hosts a public game; the peer joins the lobby it finds, brings its main player and plays in the host's channel.</summary>
            public static Peer Join()
            {
                var guest = new Peer();
                var network = NetworkManagerBase.Singleton;
                network.HostGame(NetworkGameType.Public, 4);
                guest.Frames(30);
                Assert.True(network.IsConnected && network.IsHost);

                var lobbies = guest._platform.GetLobbyInterface();
                var first = new LobbySearchCopySearchResultByIndexOptions { LobbyIndex = 0 };
                Assert.Equal(Result.Success, guest.Search().CopySearchResultByIndex(ref first, out LobbyDetails lobby));
                Result joined = Result.UnexpectedError;
                var join = new JoinLobbyOptions { LobbyDetailsHandle = lobby, LocalUserId = guest._id };
                lobbies.JoinLobby(ref join, null, (ref JoinLobbyCallbackInfo info) => { joined = info.ResultCode; guest._lobbyId = info.LobbyId; });
                guest.Frames(2);
                Assert.Equal(Result.Success, joined);
                guest.SetMemberAttribute("GUESTS", (long)GuestID.Main);
                guest.SetMemberAttribute("CHANNEL", network.Channel);
                guest.Frames(30);
                Assert.Equal(2u, network.GetMemberCount());
                guest.Accept();
                return guest;
            }

            /// <summary>The peer hosts a lobby of the engine's lobby version (3), for four members, with room for the engine's player; the engine finds it and joins.</summary>
            public static Peer Host()
            {
                Peer host = Lobby(3);
                var network = NetworkManagerBase.Singleton;
                network.FindGames(true);
                host.Frames(60);
                Assert.True(network.IsConnected && !network.IsHost);
                host.Accept();
                return host;
            }

            /// <summary>The peer hosts a lobby of this lobby version, for four members; the engine plays the first stage and signs in.</summary>
            public static Peer Lobby(long version)
            {
                var host = new Peer();
                var network = NetworkManagerBase.Singleton;
                var lobbies = host._platform.GetLobbyInterface();
                var create = new CreateLobbyOptions { LocalUserId = host._id, MaxLobbyMembers = 4, PermissionLevel = LobbyPermissionLevel.Publicadvertised, PresenceEnabled = true, BucketId = PlatformsExtraInfo.CurrentDeviceBucketID, DisableHostMigration = true };
                lobbies.CreateLobby(ref create, null, (ref CreateLobbyCallbackInfo info) => host._lobbyId = info.LobbyId);
                host.Frames(2);
                foreach (var (key, value) in new[] { ("VERSION", version), ("SLOTS", 3L), ("MAXMB", 4L) })
                    host.SetLobbyAttribute(key, value);
                host.SetMemberAttribute("GUESTS", (long)GuestID.Main);
                host.Frames(2);
                // The engine plays the first stage, as the program starts, and signs in.
                StageList.Singleton.SwitchToStage(StageList.Singleton.GetStageDataByIndex(0), true);
                network.LogIn();
                host.Frames(60);
                return host;
            }

            public string LobbyId => _lobbyId;

            /// <summary>A search of the public lobbies, done.</summary>
            public LobbySearch Search()
            {
                var searchOptions = new CreateLobbySearchOptions { MaxResults = 10 };
                _platform.GetLobbyInterface().CreateLobbySearch(ref searchOptions, out LobbySearch search);
                var find = new LobbySearchFindOptions { LocalUserId = _id };
                search.Find(ref find, null, (ref LobbySearchFindCallbackInfo info) => { });
                Frames(2);
                return search;
            }

            public void SetLobbyAttribute(string key, long value) => UpdateLobby(modification =>
            {
                var attribute = new LobbyModificationAddAttributeOptions { Attribute = new AttributeData { Key = key, Value = value }, Visibility = LobbyAttributeVisibility.Public };
                modification.AddAttribute(ref attribute);
            });

            public void SetMemberAttribute(string key, long value) => UpdateLobby(modification =>
            {
                var attribute = new LobbyModificationAddMemberAttributeOptions { Attribute = new AttributeData { Key = key, Value = value }, Visibility = LobbyAttributeVisibility.Public };
                modification.AddMemberAttribute(ref attribute);
            });

            void UpdateLobby(Action<LobbyModification> change)
            {
                var lobbies = _platform.GetLobbyInterface();
                var modify = new UpdateLobbyModificationOptions { LobbyId = _lobbyId, LocalUserId = _id };
                lobbies.UpdateLobbyModification(ref modify, out LobbyModification modification);
                change(modification);
                var update = new UpdateLobbyOptions { LobbyModificationHandle = modification };
                lobbies.UpdateLobby(ref update, null, (ref UpdateLobbyCallbackInfo info) => { });
            }

            public void Accept()
            {
                var accept = new AcceptConnectionOptions { LocalUserId = _id, RemoteUserId = EpicHelper.LocalUserId, SocketId = Game };
                _platform.GetP2PInterface().AcceptConnection(ref accept);
            }

            /// <summary>Frames of the engine, and of the peer's client.</summary>
            public void Frames(int count)
            {
                for (int i = 0; i < count; i++)
                {
                    CalteRiaGame.TickEngine(1f / 60, true);
                    _platform.Tick();
                    DeviceTests.RunQueuedGraphicsWork();
                    System.Threading.Thread.Sleep(2);
                }
            }

            public void Send(byte[] packets)
            {
                var send = new SendPacketOptions { LocalUserId = _id, RemoteUserId = EpicHelper.LocalUserId, SocketId = Game, Data = new ArraySegment<byte>(packets), Reliability = PacketReliability.ReliableOrdered };
                _platform.GetP2PInterface().SendPacket(ref send);
            }

            /// <summary>The packets the engine sent the peer since the last call: each one's type, and its data after its size.</summary>
            public List<(PacketType Type, byte[] Data)> Received()
            {
                var packets = new List<(PacketType, byte[])>();
                byte[] buffer = new byte[4096];
                ProductUserId from = null;
                SocketId socket = default;
                var receive = new ReceivePacketOptions { LocalUserId = _id, MaxDataSizeBytes = 4096 };
                while (_platform.GetP2PInterface().ReceivePacket(ref receive, ref from, ref socket, out _, new ArraySegment<byte>(buffer), out uint size) == Result.Success)
                {
                    for (int at = 0; at + 3 <= size; )
                    {
                        short length = BitConverter.ToInt16(buffer, at + 1);
                        packets.Add(((PacketType)buffer[at], buffer[(at + 3)..(at + 1 + length)]));
                        at += 1 + length + sizeof(uint);
                    }
                }
                return packets;
            }

            public void Dispose()
            {
                var leave = new LeaveLobbyOptions { LocalUserId = _id, LobbyId = _lobbyId };
                _platform.GetLobbyInterface().LeaveLobby(ref leave, null, (ref LeaveLobbyCallbackInfo info) => { });
                Frames(2);
                NetworkManagerBase.Singleton.Disconnect();
                Frames(10);
                ClosePopups();
            }
        }

        [Fact]
        public void Host_TakesAGuestIntoItsLobby_AndAnswersItsPing()
        {
            using var guest = Peer.Join();
            var network = NetworkManagerBase.Singleton;

            // A ping request written by the engine's own packet code, sent to the host.
            byte[] ping = Written(new PacketPing(), PacketType.Ping, null);
            guest.Send(ping);
            guest.Frames(30);
            long askedAt = BitConverter.ToInt64(ping, 4);
            Assert.Contains(guest.Received(), p => p.Type == PacketType.Ping && p.Data[0] == (byte)PacketPing.PingType.Reply && BitConverter.ToInt64(p.Data, 1) == askedAt);

            // A game message from the guest reaches the host's objects that listen for it.
            var listener = new Listener();
            listener.Init();
            guest.Send(Written(network.PacketMan.PacketReadWriters[(int)PacketType.Message], PacketType.Message, new PacketMessageInfo(null, null, (int)CalteRia.Messaging.MessageType.Custom + 7)));
            guest.Frames(10);
            Assert.Equal(1, listener.Heard);
        }

        [Fact]
        public void Host_LocksItsLobby_WhichNoSearchFindsThen()
        {
            using var guest = Peer.Join();
            NetworkManagerBase.Singleton.ChangeLobbyLocked(true);
            guest.Frames(30);
            Assert.True(NetworkManagerBase.Singleton.LobbyLocked);
            var count = new LobbySearchGetSearchResultCountOptions();
            Assert.Equal(0u, guest.Search().GetSearchResultCount(ref count));
        }

        [Fact]
        public void Host_ReadsEachPacketOfAGuest_AndAnswersItsRequests()
        {
            using var guest = Peer.Join();
            var network = NetworkManagerBase.Singleton;
            byte[] Packet(PacketType type, object data) => Written(network.PacketMan.PacketReadWriters[(int)type], type, data);

            // The host plays the stage that it is sent.
            StageData stage = StageList.Singleton.GetStageDataByIndex(0);
            guest.Send(Packet(PacketType.SwitchToStage, new object[] { stage, true, false }));
            guest.Frames(120);
            Assert.IsType<Stage>(ContextManager.Singleton.CurrentContext);
            Assert.Same(stage, CalteRia.Data.GameInfoBase.Singleton.CurrentStageData);

            PlayerInfo guestPlayer = PlayerManager.Singleton.Players.Single(p => p.IsNetworkPlayer);
            guest.Received();

            // The guest's player is ready in the context that it names.
            guest.Send(Packet(PacketType.PlayerReady, null));
            guest.Frames(5);
            Assert.True(guestPlayer.Ready);
            Assert.Equal(ContextManager.Singleton.CurrentContextNameStripped, guestPlayer.ReadyContext);

            // Its save comes as it was written, with the first stage as the last one played.
            guestPlayer.Save.LastStagePlayed = stage.Name;
            byte[] save = Packet(PacketType.Savegame, guestPlayer);
            guestPlayer.Save.LastStagePlayed = "";
            guest.Send(save);
            guest.Frames(5);
            Assert.Equal(stage.Name, guestPlayer.Save.LastStagePlayed);
            Assert.True(guestPlayer.NetworkUpdated);

            // The player ids of the host's table, and their owners, come back as the host wrote them.
            byte guestPlayerID = guestPlayer.PlayerID;
            byte[] ids = Packet(PacketType.SynchPlayerManager, null);
            guestPlayer.ForcePlayerID(7);
            guest.Send(ids);
            guest.Frames(5);
            Assert.Equal(guestPlayerID, guestPlayer.PlayerID);

            // Packets of a game object are read only from a guest in the host's channel.
            Scene2d level = ((Stage)ContextManager.Singleton.CurrentContext).Level;
            var crate = new GameObject2d();
            crate.Init();
            level.AddGameObject(new CalteRia.Graphics.Playfield.GameObjectData(crate, true));
            crate.Position = new Vector3(5, 6, 0);
            byte[] moved = Packet(PacketType.GameObject, crate);
            crate.Position = Vector3.Zero;
            guest.SetMemberAttribute("CHANNEL", 3);
            guest.Frames(30);
            guest.Send(moved);
            guest.Frames(5);
            Assert.Equal(Vector3.Zero, crate.Position);
            guest.SetMemberAttribute("CHANNEL", network.Channel);
            guest.Frames(30);
            guest.Send(moved);
            guest.Frames(5);
            Assert.Equal(new Vector3(5, 6, 0), crate.Position);

            // An object spawned by the guest comes out of the host's pool, under the guest's id.
            LevelTests.WriteCrateTemplate();
            GameObjectPoolManager.Singleton.AddPool("Test\\Crate", 1);
            var spawnedID = Guid.NewGuid();
            guest.Send(Packet(PacketType.ObjectSpawned, new PooledGameObjectInfo("Test\\Crate", new Vector3(7, 8, 0), spawnedID)));
            guest.Frames(5);
            Assert.Equal(new Vector3(7, 8, 0), Scene2d.Active.Registry.Resolve(spawnedID).Position);

            // A context message reaches the host's context.
            var message = new BinaryWriter(new MemoryStream());
            message.Write(5);
            guest.Send(Packet(PacketType.ContextMessage, message));
            guest.Frames(5);
            Assert.Equal(5, (int)typeof(Context.Context).GetProperty("CurrentMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(level));

            // Asked for the game, the host sends it to the guest, in the channel of its context,
            // with its level's network objects.
            crate.IsNetworkObject = true;
            guest.Received();
            guest.Send(Packet(PacketType.RequestSyncGame, null));
            guest.Frames(5);
            byte[] sync = guest.Received().First(p => p.Type == PacketType.SyncGame).Data;
            Assert.Equal(guestPlayer.NetInfo.GetUniqueID(), BitConverter.ToInt32(sync, 0));
            Assert.Equal(ContextManager.Singleton.CurrentContext.NetworkChannel, sync[4]);
            Assert.True(sync.AsSpan(13).IndexOf(crate.Id.ToByteArray()) >= 0);

            // Asked to let a second player of the guest join, the host accepts it with the same input.
            guest.Send(Packet(PacketType.RequestGuestJoin, new PacketRequestGuestJoin.RequestJoinInfo(CalteRia.Input.SyrirenInputType.Controller1, 2, PacketRequestGuestJoin.GuestRequestType.Join)));
            guest.Frames(5);
            byte[] accepted = guest.Received().First(p => p.Type == PacketType.RequestGuestJoin).Data;
            Assert.Equal(new byte[] { (byte)PacketRequestGuestJoin.GuestRequestType.HostAccept, (byte)CalteRia.Input.SyrirenInputType.Controller1, 2, 0, 0, 0, 0, 0, 0, 0 }, accepted);
        }

        [Fact]
        public void Guest_JoinsALobbyItFinds_AndLoadsItsStageWithTheHostsGame()
        {
            using var host = Peer.Host();
            var network = NetworkManagerBase.Singleton;
            var packets = network.PacketMan.PacketReadWriters;
            NetworkUserInfo engine = PlayerManager.Singleton.GetLocalHost().NetInfo;
            var game = CalteRia.Data.GameInfoBase.Singleton;

            // The host's game info comes to the guest before the game, and the guest takes it on.
            game.DifficultySetting = CalteRia.Data.Difficulty.Hard;
            byte[] join = Written(packets[(int)PacketType.PrepareJoinGame], PacketType.PrepareJoinGame, engine);
            game.DifficultySetting = CalteRia.Data.Difficulty.Easy;
            host.Send(join);
            host.Frames(5);
            Assert.Equal(CalteRia.Data.Difficulty.Hard, game.DifficultySetting);

            // Loading a stage while a guest, the engine asks its host for the game, and waits for it.
            StageList.Singleton.SwitchToStage(StageList.Singleton.GetStageDataByIndex(0), true);
            host.Frames(60);
            Assert.Contains(host.Received(), p => p.Type == PacketType.RequestSyncGame);
            Assert.True(ContextManager.Singleton.Loading);
            Assert.False(network.ReceivedGameSync);

            // The game comes with the objects of the host's level (written here by the stage, as a
            // host's is), and the guest's level reads them.
            Scene2d level = ((Stage)ContextManager.Singleton.CurrentContext).Level;
            GameObject2d crate = level.GameObject2dList.First(o => o.GameObject.Name == "Crate").GameObject;
            crate.IsNetworkObject = true;
            // A player already in the level takes its state from the game too.
            var player = new TestPlayer { PlayerInfo = PlayerManager.Singleton.GetLocalHost(), IsNetworkObject = true };
            player.Init();
            level.AddGameObject(new CalteRia.Graphics.Playfield.GameObjectData(player, true));
            level.Players[player.PlayerInfo] = new List<CalteRia.GameObject.IPlayer> { player };
            Vector3 loaded = crate.Position;
            crate.Position = player.Position = new Vector3(40, 50, 0);
            var sync = PacketSyncGame.GenerateSyncExport(engine);
            crate.Position = player.Position = loaded;
            // The loading ends once the host is ready in the stage's channel.
            host.Send(Written(packets[(int)PacketType.SyncGame], PacketType.SyncGame, sync));
            host.Frames(5);
            Assert.True(network.ReceivedGameSync);
            Assert.True(ContextManager.Singleton.Loading);
            host.SetMemberAttribute("CHANNEL", ContextManager.Singleton.CurrentContext.NetworkChannel);
            host.Send(Written(packets[(int)PacketType.PlayerReady], PacketType.PlayerReady, null));
            host.Frames(30);
            Assert.False(ContextManager.Singleton.Loading);
            Assert.IsType<Stage>(ContextManager.Singleton.CurrentContext);
            Assert.Equal(new Vector3(40, 50, 0), crate.Position);
            Assert.Equal(new Vector3(40, 50, 0), player.Position);
        }

        class TestPlayer : Actor2d, CalteRia.GameObject.IPlayer
        {
            public byte PlayerIndex { get; set; }
            public PlayerInfo PlayerInfo { get; set; }
            public bool IsReadyForCutsceneLock => true;
            public bool CutsceneCollisionsEnabled { get; set; }
            public bool CanDoCutsceneActions => true;
            public bool IsActivePlayerObject => true;
            public void SpawnIn(PlayerInfo playerInfo, bool spawnAtStart, bool forced) { }
            public void Removed() { }
        }

        /// <summary>Closes the popups the engine showed, as the player does.</summary>
        static void ClosePopups()
        {
            while (ContextManager.Singleton.Popup.Visible)
                ContextManager.Singleton.Popup.Accept(false);
        }

        [Fact]
        public void Guest_KickedByAPacketOfTheHost_LeavesTheGame()
        {
            using var host = Peer.Host();
            var network = NetworkManagerBase.Singleton;
            PacketBase kick = network.PacketMan.PacketReadWriters[(int)PacketType.KickPlayer];
            host.Send(Written(kick, PacketType.KickPlayer, PlayerManager.Singleton.LocalHostPlayer.PlayerID));
            host.Frames(10);
            Assert.Equal(NetworkSessionState.Disconnected, network.CurrentState);
            Assert.True(ContextManager.Singleton.Popup.Visible);
            ClosePopups();
        }

        [Fact]
        public void JoinByLobbyId_RefusedForItsVersion_LeavesTheNextJoinFree()
        {
            using var host = Peer.Lobby(2);
            var network = NetworkManagerBase.Singleton;
            network.FindSpecificLobbyToJoinAndJoin(host.LobbyId);
            host.Frames(60);
            Assert.Equal(NetworkSessionState.Disconnected, network.CurrentState);
            Assert.True(ContextManager.Singleton.Popup.Visible);
            ClosePopups();

            host.SetLobbyAttribute("VERSION", 3);
            host.Frames(2);
            network.FindSpecificLobbyToJoinAndJoin(host.LobbyId);
            host.Frames(60);
            Assert.True(network.IsConnected && !network.IsHost);
            host.Accept();
        }

        /// <summary>The bytes of one packet as the engine's packet manager writes it.</summary>
        static byte[] Written(PacketBase packet, PacketType type, object data)
        {
            var buffer = new PacketData(true, null);
            Assert.True(packet.BeginWrite());
            buffer.Writer.Write((byte)type);
            packet.Write(buffer.Writer, data);
            packet.WritePacketSize(buffer.Writer);
            packet.EndWrite();
            buffer.SubmitPacket();
            return buffer.UsedPacketStreams[0].ToArray();
        }

        [Fact]
        public void Packets_AreReadBackWhole_AndDoWhatTheySay()
        {
            MenuTests.Setup();
            var scene = new CalteRia.Scene.Scene2d();
            var spawner = new GameObject2d { Active = true };
            var proxy = new GameObject2d { Role = NetworkRole.SimulatedProxy };
            scene.AddGameObject(new CalteRia.Graphics.Playfield.GameObjectData(spawner, true));
            scene.AddGameObject(new CalteRia.Graphics.Playfield.GameObjectData(proxy, true));
            var cases = new (PacketType Type, object Data)[]
            {
                (PacketType.KeepAlive, null),
                (PacketType.Ping, null),
                (PacketType.KickPlayer, (byte)3),
                (PacketType.PlayerInfo, CalteRia.Player.PlayerManager.Singleton.LocalHostPlayer),
                (PacketType.RefreshGameInfo, null),
                (PacketType.FailSafeSpawnerDisabled, spawner),
                (PacketType.GameObjectAuthorityHandoff, (proxy, AuthorityHandoffReason.AcceptHandoff)),
            };
            var packets = NetworkManagerBase.Singleton.PacketMan.PacketReadWriters;
            foreach (var (type, data) in cases)
            {
                PacketBase packet = packets[(int)type];
                byte[] bytes = Written(packet, type, data);
                var reader = new SyrirenBinaryReader(new MemoryStream(bytes));
                Assert.Equal((byte)type, reader.ReadByte());
                Assert.True(packet.BeginRead(reader), type.ToString());
                Assert.True(packet.Read(reader), type.ToString());
                Assert.True(packet.IsAtEndOfPacket(reader), type.ToString());
                packet.EndRead();
                Assert.Equal(PacketManager.DEADBEEF, reader.ReadUInt32());
            }
            Assert.False(spawner.Active);

            // Voice is not played here: its reader leaves the voice data, which the packet manager
            // skips, and it still reads the packet that comes after it.
            var second = new GameObject2d { Active = true };
            scene.AddGameObject(new CalteRia.Graphics.Playfield.GameObjectData(second, true));
            byte[] both = Written(packets[(int)PacketType.VoiceChat], PacketType.VoiceChat, null).Concat(Written(packets[(int)PacketType.FailSafeSpawnerDisabled], PacketType.FailSafeSpawnerDisabled, second)).ToArray();
            NetworkManagerBase.Singleton.PacketMan.Receive(new SyrirenBinaryReader(new MemoryStream(both)), both.Length);
            Assert.False(second.Active);
            Assert.Equal(NetworkRole.Authority, proxy.Role);
            PacketPing.Reset();
        }
    }
}
