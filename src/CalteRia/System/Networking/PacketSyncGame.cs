/*
 * Streams the current context's game-sync snapshot from the host to one player in chunks.
 * GenerateSyncExport serializes the snapshot once. Each Write sends up to 1024 bytes from the
 * export's Offset, advances it and sets Done on the last chunk, so the sender keeps calling Write
 * with the same SyncExport. On the targeted non-host, Read appends each chunk to a static buffer
 * and flags completion. ConsumeSyncImport then returns the bytes and resets that buffer.
 */
using CalteRia.Context;
using System;
using System.IO;
using System.Linq;

namespace CalteRia.System.Networking {
    public class PacketSyncGame : PacketBase {
        public static byte SyncChannel { get; set; } = byte.MaxValue;

        private const int DATA_SPLIT_MAX_LENGTH = 1024;

        private static MemoryStream _syncImportData = new MemoryStream();
        private static bool _syncImportComplete = false;

        public class SyncExport {
            public NetworkUserInfo User;
            public byte[] Data;
            public int Offset;
            public bool Done;
        }

        public static bool SyncImportReady { get { return _syncImportComplete; } }

        public static byte[] ConsumeSyncImport() {
            lock(_syncImportData) {
                byte[] output = null;

                _syncImportData.Position = 0;
                // Returns null unless connected as a non-host. The buffer and flag are reset
                // either way.
                if(NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
                    output = _syncImportData.ToArray();
                _syncImportData.SetLength(0);

                _syncImportComplete = false;
                return output;
            }
        }

        public static SyncExport GenerateSyncExport(NetworkUserInfo user) {
            using(MemoryStream data = new MemoryStream()) {
                using(SyrirenBinaryWriter dataWriter = new SyrirenBinaryWriter(data)) {
                    ContextManager.Singleton.CurrentContext.WriteNetworkGameSync(dataWriter);
                    return new SyncExport {
                        User = user,
                        Data = data.ToArray(),
                        Offset = 0,
                    };
                }
            }
        }

        public override void Write(BinaryWriter packetWriter, object data) {
            base.Write(packetWriter, data);

            SyncExport export = (SyncExport) data;

            // 2500 bytes go out as 1024, 1024 and 452. On the third call Offset is 2048, len is
            // 452, and done becomes true.
            int len = Math.Min(export.Data.Length - export.Offset, DATA_SPLIT_MAX_LENGTH);
            bool done = export.Offset + len >= export.Data.Length;

            _log.Debug($"PacketSyncGame.Write: Sending sync. target={export.User.GetUniqueID()} {export.User.DisplayName}, offset = {export.Offset} / {export.Data.Length} (sending {len} bytes)");

            // The header is target ID, context channel, offset and total length, followed by the
            // chunk bytes. The chunk length is not sent.
            packetWriter.Write(export.User.GetUniqueID());

            packetWriter.Write(ContextManager.Singleton.CurrentContext.NetworkChannel);

            packetWriter.Write(export.Offset);
            packetWriter.Write(export.Data.Length);
            packetWriter.Write(export.Data, export.Offset, len);
            export.Offset += len;

            export.Done = done;
        }

        public override bool Read(BinaryReader packetReader) {
            if (NetworkManagerBase.Singleton.IsHost) {
                _log.Debug($"PacketSyncGame.Read: only non-hosts should handle this packet. ignoring.");
                return false;
            }

            int id = packetReader.ReadInt32();

            PlayerInfo info = PlayerManager.Singleton.GetPlayerByNetInfo(id);

            if (info == null) {
                _log.Debug($"PacketSyncGame.Read: target={id} - unknown net info id. ignoring.");
                return false;
            }

            // Stored before the local-player check, so any packet with a known target updates it.
            SyncChannel = packetReader.ReadByte();

            PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
            if (local != info) {
                _log.Debug($"PacketSyncGame.Read: target={id} {info.NetInfo.DisplayName} - intended for another player (local player is {local.NetInfo.GetUniqueID()} {local.NetInfo.DisplayName}), ignoring.");
                return false;
            }

            int off = packetReader.ReadInt32();
            int size = packetReader.ReadInt32();
            // The chunk length is inferred from the bytes left before _dataEndPos.
            int remains = _dataEndPos - (int) packetReader.BaseStream.Position;
            // off only decides completion; chunks are appended in arrival order, so they must
            // arrive in sequence.
            bool done = off + remains >= size;

            _log.Debug($"PacketSyncGame.Read: Received sync. target={id} {info.NetInfo.DisplayName}, offset = {off} / {size} (received {remains} bytes)");

            lock(_syncImportData) {
                if(remains > 0) {
                    int importSize = (int) _syncImportData.Length;
                    // Grows the stream, then reads straight into its underlying array after the
                    // previous end.
                    _syncImportData.SetLength(importSize + remains);
                    packetReader.Read(_syncImportData.GetBuffer(), importSize, remains);
                }

                _syncImportComplete = done;
            }

            if(done)
                _log.Debug($"PacketSyncGame.Read: Sync import data done downloading!");

            return true;
        }
    }
}
