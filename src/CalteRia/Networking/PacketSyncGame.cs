/*
 * Streams the host's game-state snapshot to one client in slices of at most 1024 bytes.
 * GenerateSyncExport serialises the current context into a SyncExport, and each Write sends the
 * next slice from its Offset, advances it and sets Done on the last slice. On the client, Read
 * appends slices addressed to the local host player to a static buffer and marks the import
 * complete once the slices reach the announced total; ConsumeSyncImport then hands over the bytes
 * and empties the buffer. The buffer is shared, so access locks on it.
 */
using System;
using System.IO;
using CalteRia.Types;

namespace CalteRia.Networking
{
    public class PacketSyncGame : PacketBase
    {
        private static MemoryStream _syncImportData = new MemoryStream();
        private static bool _syncImportComplete = false;

        public static bool SyncImportReady => _syncImportComplete;

        /// <summary>
        /// Stays 255 until a sync packet arrives; Read stores the sender's channel byte here before
        /// checking the target, so packets meant for other players also set it.
        /// </summary>
        public static byte SyncChannel { get; set; } = 255;

        public static byte[] ConsumeSyncImport()
        {
            lock (_syncImportData)
            {
                byte[] data = null;
                _syncImportData.Position = 0;
                // On a host or when disconnected the buffered bytes are dropped and null is
                // returned.
                if (NetworkManager.Singleton.IsConnected && !NetworkManager.Singleton.IsHost)
                {
                    data = _syncImportData.ToArray();
                }
                _syncImportData.SetLength(0);
                _syncImportComplete = false;
                return data;
            }
        }

        public static SyncExport GenerateSyncExport(NetworkUserInfo user)
        {
            using (var exportStream = new MemoryStream())
            using (var writer = new SyrirenBinaryWriter(exportStream))
            {
                Context.ContextManager.Singleton.CurrentContext.WriteNetworkGameSync(writer);
                return new SyncExport {
                    User = user,
                    Data = exportStream.ToArray(),
                    Offset = 0,
                };
            }
        }

        public class SyncExport
        {
            public NetworkUserInfo User;
            public byte[] Data;
            public int Offset;
            public bool Done;
        }

        private const int DATA_SPLIT_MAX_LENGTH = 1024;

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            var packetData = (SyncExport)data;
            // Example: a 2500-byte export goes out as 1024, 1024 and 452 bytes; the third call
            // sees Offset 2048, sends 452 and sets Done.
            var dataLeft = packetData.Data.Length - packetData.Offset;
            var length = Math.Min(dataLeft, DATA_SPLIT_MAX_LENGTH);
            var finished = packetData.Offset + length >= packetData.Data.Length;
            _log.Debug("PacketSyncGame.Write: Sending sync. target={0} {1}, offset = {2} / {3} (sending {4} bytes)",
                packetData.User.GetUniqueID(), packetData.User.DisplayName, packetData.Offset, packetData.Data.Length, length
            );

            packetWriter.Write(packetData.User.GetUniqueID());
            packetWriter.Write(Context.ContextManager.Singleton.CurrentContext.NetworkChannel);
            // Offset and total length let the receiver tell when the last slice has arrived.
            packetWriter.Write(packetData.Offset);
            packetWriter.Write(packetData.Data.Length);
            packetWriter.Write(packetData.Data, packetData.Offset, length);

            packetData.Offset += length;
            packetData.Done = finished;
        }
        public override bool Read(BinaryReader packetReader)
        {
            if (NetworkManager.Singleton.IsHost)
            {
                _log.Debug("PacketSyncGame.Read: only non-hosts should handle this packet. ignoring.");
                return false;
            }

            int targetID = packetReader.ReadInt32();

            Player.PlayerInfo player = Player.PlayerManager.Singleton.GetPlayerByNetInfo(targetID);
            if (player == null)
            {
                _log.Debug("PacketSyncGame.Read: target={0} - unknown net info id. ignoring.", targetID);
                return false;
            }

            SyncChannel = packetReader.ReadByte();

            Player.PlayerInfo targetPlayer = Player.PlayerManager.Singleton.GetLocalHost();
            if (targetPlayer != player)
            {
                _log.Debug("PacketSyncGame.Read: target={0} {1} - intended for another player (local player is {2} {3}), ignoring.",
                   targetID, player.NetInfo.DisplayName, targetPlayer.NetInfo.GetUniqueID(), targetPlayer.NetInfo.DisplayName);
                return false;
            }

            int offset = packetReader.ReadInt32();
            int totalLength = packetReader.ReadInt32();
            // The slice length is not sent; it is whatever remains before the packet's end
            // position.
            var dataLeft = _dataEndPos - (int)packetReader.BaseStream.Position;
            // Example: offset 2048 plus 452 received bytes reaches the 2500 total, so the import
            // is marked finished.
            var finished = offset + dataLeft >= totalLength;

            _log.Debug("PacketSyncGame.Read: Received sync. target={0} {1}, offset = {2} / {3} (received {4} bytes)",
                targetID, player.NetInfo.DisplayName, offset, totalLength, dataLeft
            );

            lock (_syncImportData)
            {
                if (dataLeft > 0)
                {
                    // Slices are appended in arrival order; the received offset only feeds the
                    // completion check and does not place the bytes.
                    var pos = (int)_syncImportData.Length;
                    _syncImportData.SetLength(pos + dataLeft);
                    packetReader.Read(_syncImportData.GetBuffer(), pos, dataLeft);
                }
                _syncImportComplete = finished;
            }

            if (finished)
            {
                _log.Debug("PacketSyncGame.Read: Sync import data done downloading!");
            }

            return true;
        }
    }
}
