using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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

        static readonly SocketId Game = new SocketId { SocketName = "GAME" };

        [Fact]
        public void Host_TakesAGuestIntoItsLobby_AndAnswersItsPing()
        {
            MenuTests.Setup();
            var network = NetworkManagerBase.Singleton;
            var platformOptions = new Options();
            var guest = PlatformInterface.Create(ref platformOptions);
            void Frames(int count)
            {
                for (int i = 0; i < count; i++)
                {
                    CalteRiaGame.TickEngine(1f / 60, true);
                    guest.Tick();
                    System.Threading.Thread.Sleep(2);
                }
            }
            Frames(10);
            network.HostGame(NetworkGameType.Public, 4);
            Frames(30);
            Assert.True(network.IsConnected && network.IsHost);

            // The guest signs in with its own Steam ticket and joins the lobby it finds.
            ProductUserId guestId = null;
            ContinuanceToken newUser = null;
            var connect = guest.GetConnectInterface();
            var login = new LoginOptions { Credentials = new Credentials { Type = ExternalCredentialType.SteamSessionTicket, Token = Convert.ToHexString(Encoding.UTF8.GetBytes("76561198000000002:epiconlineservices:1")) } };
            connect.Login(ref login, null, (ref LoginCallbackInfo info) => newUser = info.ContinuanceToken);
            Frames(2);
            var create = new CreateUserOptions { ContinuanceToken = newUser };
            connect.CreateUser(ref create, null, (ref CreateUserCallbackInfo info) => guestId = info.LocalUserId);
            Frames(2);
            var lobbies = guest.GetLobbyInterface();
            var searchOptions = new CreateLobbySearchOptions { MaxResults = 10 };
            lobbies.CreateLobbySearch(ref searchOptions, out LobbySearch search);
            var find = new LobbySearchFindOptions { LocalUserId = guestId };
            search.Find(ref find, null, (ref LobbySearchFindCallbackInfo info) => { });
            Frames(2);
            var first = new LobbySearchCopySearchResultByIndexOptions { LobbyIndex = 0 };
            Assert.Equal(Result.Success, search.CopySearchResultByIndex(ref first, out LobbyDetails lobby));
            Result joined = Result.UnexpectedError;
            Utf8String lobbyId = null;
            var join = new JoinLobbyOptions { LobbyDetailsHandle = lobby, LocalUserId = guestId };
            lobbies.JoinLobby(ref join, null, (ref JoinLobbyCallbackInfo info) => { joined = info.ResultCode; lobbyId = info.LobbyId; });
            Frames(2);
            Assert.Equal(Result.Success, joined);
            // As the engine's guest does, it tells the lobby which of its players come (its main one).
            var modify = new UpdateLobbyModificationOptions { LobbyId = lobbyId, LocalUserId = guestId };
            lobbies.UpdateLobbyModification(ref modify, out LobbyModification members);
            var guests = new LobbyModificationAddMemberAttributeOptions { Attribute = new AttributeData { Key = "GUESTS", Value = (long)GuestID.Main }, Visibility = LobbyAttributeVisibility.Public };
            members.AddMemberAttribute(ref guests);
            var update = new UpdateLobbyOptions { LobbyModificationHandle = members };
            lobbies.UpdateLobby(ref update, null, (ref UpdateLobbyCallbackInfo info) => { });
            Frames(30);
            Assert.Equal(2u, network.GetMemberCount());

            // A ping request written by the engine's own packet code, sent to the host.
            var p2p = guest.GetP2PInterface();
            var accept = new AcceptConnectionOptions { LocalUserId = guestId, RemoteUserId = EpicHelper.LocalUserId, SocketId = Game };
            p2p.AcceptConnection(ref accept);
            var request = new PacketData(true, null);
            var ping = new PacketPing();
            ping.BeginWrite();
            request.Writer.Write((byte)PacketType.Ping);
            ping.Write(request.Writer, null);
            ping.WritePacketSize(request.Writer);
            ping.EndWrite();
            request.SubmitPacket();
            byte[] sent = request.UsedPacketStreams[0].ToArray();
            var send = new SendPacketOptions { LocalUserId = guestId, RemoteUserId = EpicHelper.LocalUserId, SocketId = Game, Data = new ArraySegment<byte>(sent), Reliability = PacketReliability.ReliableOrdered };
            p2p.SendPacket(ref send);
            Frames(30);

            long askedAt = BitConverter.ToInt64(sent, 4);
            var replies = new List<long>();
            byte[] buffer = new byte[4096];
            ProductUserId from = null;
            SocketId socket = default;
            var receive = new ReceivePacketOptions { LocalUserId = guestId, MaxDataSizeBytes = 4096 };
            while (p2p.ReceivePacket(ref receive, ref from, ref socket, out _, new ArraySegment<byte>(buffer), out uint size) == Result.Success)
            {
                for (int at = 0; at + 12 <= size; at++)
                {
                    if (buffer[at] == (byte)PacketType.Ping && buffer[at + 3] == (byte)PacketPing.PingType.Reply)
                        replies.Add(BitConverter.ToInt64(buffer, at + 4));
                }
            }
            Assert.Contains(askedAt, replies);

            // A game message from the guest reaches the host's objects that listen for it.
            var listener = new Listener();
            listener.Init();
            byte[] message = Written(network.PacketMan.PacketReadWriters[(int)PacketType.Message], PacketType.Message, new PacketMessageInfo(null, null, (int)CalteRia.Messaging.MessageType.Custom + 7));
            var sendMessage = new SendPacketOptions { LocalUserId = guestId, RemoteUserId = EpicHelper.LocalUserId, SocketId = Game, Data = new ArraySegment<byte>(message), Reliability = PacketReliability.ReliableOrdered };
            p2p.SendPacket(ref sendMessage);
            Frames(10);
            Assert.Equal(1, listener.Heard);
            network.Disconnect();
            Frames(10);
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
            Assert.Equal(NetworkRole.Authority, proxy.Role);
            PacketPing.Reset();
        }
    }
}
