using System.IO;
using CalteRia.Context;
using CalteRia.Player;

namespace CalteRia.Networking
{
    /// <summary>Tells the others which context the sender's players are ready in.</summary>
    public class PacketPlayerReady : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            packetWriter.Write(ContextManager.Singleton.CurrentContextNameStripped ?? "");
        }

        public override bool Read(BinaryReader packetReader)
        {
            string context = packetReader.ReadString();
            NetworkUserInfo sender = NetworkManagerBase.Singleton.CurrentSender;
            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                if (player.NetInfo != null && sender != null && player.NetInfo.GetUniqueID() == sender.GetUniqueID())
                    player.SetReady(context);
            }
            return true;
        }
    }

    /// <summary>
    /// The data of players: of one player (a PlayerInfo), or of every player of a network user
    /// (a NetworkUserInfo); the receiver updates the players it has under the same ids.
    /// </summary>
    public class PacketPlayerInfo : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            var players = new System.Collections.Generic.List<PlayerInfo>();
            if (data is PlayerInfo one)
                players.Add(one);
            else if (data is NetworkUserInfo user)
                players.AddRange(PlayerManager.Singleton.Players.FindAll(p => p.NetInfo != null && p.NetInfo.GetUniqueID() == user.GetUniqueID()));
            packetWriter.Write((byte)players.Count);
            foreach (PlayerInfo player in players)
            {
                packetWriter.Write(player.PlayerID);
                player.WritePacket(packetWriter);
            }
        }

        public override bool Read(BinaryReader packetReader)
        {
            int count = packetReader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                byte id = packetReader.ReadByte();
                PlayerInfo player = PlayerManager.Singleton.GetPlayerByID(id);
                if (player != null)
                    player.ReadPacket(packetReader);
                else
                    new PlayerInfo(Input.SyrirenInputType.Network, id, null, null).ReadPacket(packetReader);
            }
            return true;
        }
    }

    /// <summary>A message of the current context to the same context of the others (a BinaryWriter that Context.CreateContextMessage made).</summary>
    public class PacketContextMessage : PacketBase
    {
        public override bool IsChannelSensitive => true;

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            byte[] message = ((MemoryStream)((BinaryWriter)data).BaseStream).ToArray();
            packetWriter.Write(message.Length);
            packetWriter.Write(message);
        }

        public override bool Read(BinaryReader packetReader)
        {
            byte[] message = packetReader.ReadBytes(packetReader.ReadInt32());
            using (var reader = new BinaryReader(new MemoryStream(message)))
                return ContextManager.Singleton.CurrentContext?.ReadContextMessage(reader) ?? true;
        }
    }

    /// <summary>The game's info (stage, difficulty, mode) sent again to players already in the game.</summary>
    public class PacketRefreshGameInfo : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            Data.GameInfoBase.Singleton.WriteJoinGame(packetWriter);
        }

        public override bool Read(BinaryReader packetReader)
        {
            return Data.GameInfoBase.Singleton.ReadJoinGame(packetReader);
        }
    }

    /// <summary>Tells the others that a spawner (a game object, by id) was turned off.</summary>
    public class PacketFailSafeSpawnerDisabled : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            packetWriter.Write(((GameObject2d)data).Id);
        }

        public override bool Read(BinaryReader packetReader)
        {
            GameObject2d spawner = Scene.Scene2d.Active?.Registry.Resolve(packetReader.ReadGuid());
            if (spawner != null)
                spawner.Active = false;
            return true;
        }
    }

    /// <summary>
    /// Passes the authority over a game object (sent as the object and a reason): the receiver takes
    /// it on an accepted hand-off or a grab, and keeps a proxy otherwise.
    /// </summary>
    public class PacketGameObjectAuthorityHandoff : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            var handoff = ((GameObject2d GameObject, AuthorityHandoffReason Reason))data;
            packetWriter.Write(handoff.GameObject.Id);
            packetWriter.Write((byte)handoff.Reason);
        }

        public override bool Read(BinaryReader packetReader)
        {
            GameObject2d gameObject = Scene.Scene2d.Active?.Registry.Resolve(packetReader.ReadGuid());
            var reason = (AuthorityHandoffReason)packetReader.ReadByte();
            if (gameObject != null && (reason == AuthorityHandoffReason.AcceptHandoff || reason == AuthorityHandoffReason.Grab))
                gameObject.Role = NetworkRole.Authority;
            return true;
        }
    }
}
