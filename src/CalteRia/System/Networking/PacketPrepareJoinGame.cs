/*
 * Carries join-game state from the host to one joining player. Write sends the target ID, then a
 * size placeholder, then GameInfoBase's join data, and patches the size afterwards. Read runs on
 * non-hosts only and keeps the data only when the target is the local player. It copies the
 * payload into a static buffer and sets JoinReady. ApplyJoinData later feeds that buffer to
 * ReadJoinGame, or DiscardJoinData drops it; both work under a lock on the buffer.
 */
using CalteRia.Data;
using System.IO;

namespace CalteRia.System.Networking {
    public class PacketPrepareJoinGame : PacketBase {
        public static bool JoinDisabled { get; set; } = false;
        public static bool JoinReady { get; set; } = false;

        private static MemoryStream _joinData;
        private static BinaryReader _joinReader;
        private static BinaryWriter _joinWriter;

        /// <summary>
        /// The reader and writer share the one stream, so they share its Position and length.
        /// </summary>
        static PacketPrepareJoinGame() {
            _joinData = new MemoryStream();
            _joinReader = new BinaryReader(_joinData);
            _joinWriter = new BinaryWriter(_joinData);
        }

        public static void DiscardJoinData() {
            lock(_joinData) {
                _log.Debug("PacketPrepareJoinGame.DiscardJoinData: discarding join data...");

                _joinData.Position = 0;
                _joinData.SetLength(0);
                JoinReady = false;
            }
        }

        public static void ApplyJoinData() {
            lock(_joinData) {
                _log.Debug("PacketPrepareJoinGame.ApplyJoinData: applying join data...");

                // Rewinds so ReadJoinGame reads from the start of the stored payload.
                _joinData.Position = 0;

                // Join data is read only on a connected non-host. The buffer is cleared and
                // JoinReady reset in every case.
                if(NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost) {
                    bool result = GameInfoBase.Singleton.ReadJoinGame(_joinReader);
                    _log.Debug("PacketPrepareJoinGame.ApplyJoinData: ReadJoinGame returned {0}...", result);
                }

                _joinData.SetLength(0);
                JoinReady = false;
            }
        }

        public override void Write(BinaryWriter packetWriter, object data) {
            base.Write(packetWriter, data);

            // data must be the target's NetworkUserInfo; any other type makes the cast throw.
            NetworkUserInfo info = (NetworkUserInfo) data;

            int id = info.GetUniqueID();

            _log.Debug("PacketPrepareJoinGame.Write target={0} {1}", id, info.DisplayName);

            packetWriter.Write(id);

            // Remember where the size field starts so it can be patched once the join data length
            // is known.
            long pos = packetWriter.BaseStream.Position;
            int size = 0;
            packetWriter.Write(size);

            GameInfoBase.Singleton.WriteJoinGame(packetWriter);

            long pos2 = packetWriter.BaseStream.Position;
            // Measured from the start of the size field, so it counts the 4-byte field itself: 100
            // bytes of join data gives 104.
            size = (int) (pos2 - pos);

            _log.Debug($" size={size}");
            _log.Debug($" pos={pos2} -> {pos}");

            // Seek back, overwrite the placeholder, then return to the end so later writes follow
            // the join data.
            packetWriter.BaseStream.Position = pos;
            packetWriter.Write(size);
            packetWriter.BaseStream.Position = pos2;
            _log.Debug($" pos={pos2} -> {pos2}");
        }

        public override bool Read(BinaryReader packetReader) {
            // Packets that are ignored return false: on the host, for an unknown target ID, or for
            // a target other than the local player.
            if (NetworkManagerBase.Singleton.IsHost) {
                _log.Debug($"PacketPrepareJoinGame.Read: only non-hosts should handle this packet. ignoring.");
                return false;
            }

            int id = packetReader.ReadInt32();

            PlayerInfo info = PlayerManager.Singleton.GetPlayerByNetInfo(id);

            if (info == null) {
                _log.Debug($"PacketPrepareJoinGame.Read: target={id} - unknown net info id. ignoring.");
                return false;
            }

            PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
            if (local != info) {
                _log.Debug($"PacketPrepareJoinGame.Read: target={id} {info.NetInfo.DisplayName} - intended for another player (local player is {local.NetInfo.GetUniqueID()} {local.NetInfo.DisplayName}), ignoring.");
                return false;
            }

            _log.Debug($"PacketPrepareJoinGame.Read: target={id} {info.NetInfo.DisplayName} - reading join data to apply later...");

            long pos = packetReader.BaseStream.Position;
            _log.Debug($" pos={pos} -> {pos}");

            int size = packetReader.ReadInt32();
            // Rejects negative sizes and sizes larger than the bytes left before _dataEndPos,
            // counted from the size field.
            if (size < 0 || size > _dataEndPos - pos) {
                _log.Debug($"PacketPrepareJoinGame.Read: target={id} {info.NetInfo.DisplayName} - invalid join data size {size}. ignoring.");
                return false;
            }

            lock(_joinData) {
                _joinData.Position = 0;
                // Setting the length first makes GetBuffer's array large enough to be filled
                // directly.
                _joinData.SetLength(size);
                _joinData.Position = 0;

                _log.Debug($" size={size}");

                packetReader.Read(_joinData.GetBuffer(), 0, size);
            }
            // Offset from the size field as in Write, this places the reader at the end of this
            // packet's join data.
            packetReader.BaseStream.Position = pos + size;

            JoinReady = true;

            return true;
        }
    }
}
