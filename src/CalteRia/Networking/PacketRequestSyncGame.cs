/*
 * Lets a remote client ask the host for a full game sync; the packet carries nothing beyond the
 * base header, and the requester comes from NetworkManager.CurrentSender. The host accepts it only
 * from a known player who is neither a guest nor local, and the result of AddSyncGameRequest
 * becomes the packet's read result.
 */
using System.IO;

namespace CalteRia.Networking
{
    public class PacketRequestSyncGame : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
        }
        public override bool Read(BinaryReader packetReader)
        {
            if (!NetworkManager.Singleton.IsHost)
            {
                _log.Debug("PacketRequestSyncGame.Read: Only hosts should handle this packet. ignoring.");
                return false;
            }

            // The requester is identified from the connection, not from packet data.
            int targetID = NetworkManager.Singleton.CurrentSender.GetUniqueID();

            Player.PlayerInfo player = Player.PlayerManager.Singleton.GetPlayerByNetInfo(targetID);
            if (player == null)
            {
                _log.Debug("PacketRequestSyncGame.Read: target={0} - unknown net info id. ignoring.", targetID);
                return false;
            }

            NetworkUserInfo user = player.NetInfo;
            if (user.IsGuest || user.IsLocal)
            {
                _log.Debug("PacketRequestSyncGame.Read: target={0} {1} - target user is not permitted to request sync (IsGuest = {2}, IsLocal = {3}). ignoring.",
                    targetID, user.DisplayName, user.IsGuest, user.IsLocal);
                return false;
            }

            return NetworkManager.Singleton.AddSyncGameRequest(player);
        }
    }
}
