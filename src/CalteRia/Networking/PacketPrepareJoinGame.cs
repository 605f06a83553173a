/*
 * Carries the host's join-game state to one specific client. Write tags the packet with the target
 * user's unique ID and a length-prefixed block from GameInfoBase.WriteJoinGame; Read on a non-host
 * copies that block into a static buffer only when the target is the local host player. The data
 * is not applied at once: JoinReady signals that it is waiting, and ApplyJoinData later replays it
 * through ReadJoinGame while connected as a client, or DiscardJoinData drops it. The buffer and
 * its reader and writer are static and shared by every instance, so each access locks on the
 * stream.
 */
using System.IO;
using CalteRia.Data;

namespace CalteRia.Networking
{
    public class PacketPrepareJoinGame : PacketBase
    {
        private static MemoryStream _joinData;
        private static BinaryReader _joinReader;
        private static BinaryWriter _joinWriter;
        
        public static bool JoinDisabled { get; set; }
        public static bool JoinReady { get; set; }

        static PacketPrepareJoinGame()
        {
            _joinData = new MemoryStream();
            _joinReader = new BinaryReader(_joinData);
            _joinWriter = new BinaryWriter(_joinData);
        }

        public static void DiscardJoinData()
        {
            lock (_joinData)
            {
                _log.Debug("PacketPrepareJoinGame.DiscardJoinData: discarding join data...");

                _joinData.Position = 0;
                _joinData.SetLength(0);
                
                JoinReady = false;
            }
        }

        public static void ApplyJoinData()
        {
            lock (_joinData)
            {
                _log.Debug("PacketPrepareJoinGame.ApplyJoinData: applying join data...");
                
                _joinData.Position = 0;
                if (NetworkManager.Singleton.IsConnected && !NetworkManager.Singleton.IsHost)
                {
                    // The reader wraps the same stream, so it starts at the position 0 set just
                    // above.
                    bool result = GameInfoBase.Singleton.ReadJoinGame(_joinReader);
                    _log.Debug("PacketPrepareJoinGame.ApplyJoinData: ReadJoinGame returned {0}...", result);
                }
                
                // The buffer is emptied whether or not the data was applied, so this method cannot
                // apply the same join data twice.
                _joinData.SetLength(0);

                JoinReady = false;
            }
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            
            NetworkUserInfo user = (NetworkUserInfo)data;

            var targetID = user.GetUniqueID();
            _log.Debug("PacketPrepareJoinGame.Write target={0} {1}", targetID, user.DisplayName);

            packetWriter.Write(targetID);

            // Writes an int placeholder, then the join data, then seeks back to overwrite the
            // placeholder with the measured size and returns to the end. The size is measured from
            // the placeholder's start, so it includes the 4-byte prefix: 100 bytes of join data
            // record 104.
            long _dataLenPos = packetWriter.BaseStream.Position;
            int _dataLen = 0;
            packetWriter.Write(_dataLen);
            GameInfoBase.Singleton.WriteJoinGame(packetWriter);
            var curPos = packetWriter.BaseStream.Position;
            _dataLen = (int)(curPos - _dataLenPos);
            _log.Debug($" size={_dataLen}");
            _log.Debug($" pos={packetWriter.BaseStream.Position} -> {_dataLenPos}");
            packetWriter.BaseStream.Position = _dataLenPos;
            packetWriter.Write(_dataLen);
            packetWriter.BaseStream.Position = curPos;
            _log.Debug($" pos={packetWriter.BaseStream.Position} -> {curPos}");
        }

        public override bool Read(BinaryReader packetReader)
        {
            if (NetworkManager.Singleton.IsHost)
            {
                _log.Debug("PacketPrepareJoinGame.Read: only non-hosts should handle this packet. ignoring.");
                return false;
            }

            // Matches the unique ID that Write puts first.
            int targetID = packetReader.ReadInt32();

            Player.PlayerInfo player = Player.PlayerManager.Singleton.GetPlayerByNetInfo(targetID);
            if (player == null)
            {
                _log.Debug("PacketPrepareJoinGame.Read: target={0} - unknown net info id. ignoring.", targetID);
                return false;
            }

            // The player resolved from the packet is compared by reference with the local host
            // player; data addressed to another client is skipped.
            Player.PlayerInfo targetPlayer = Player.PlayerManager.Singleton.GetLocalHost();
            if (targetPlayer != player)
            {
                _log.Debug("PacketPrepareJoinGame.Read: target={0} {1} - intended for another player (local player is {2} {3}), ignoring.",
                   targetID, player.NetInfo.DisplayName, targetPlayer.NetInfo.GetUniqueID(), targetPlayer.NetInfo.DisplayName);
                return false;
            }

            _log.Debug("PacketPrepareJoinGame.Read: target={0} {1} - reading join data to apply later...",
                targetID, player.NetInfo.DisplayName);
            
            // The start is taken before the length prefix is read, the same point Write measured
            // from.
            long _dataStartPos = packetReader.BaseStream.Position;
            _log.Debug($" pos={packetReader.BaseStream.Position} -> {_dataStartPos}");

            int _dataLen = packetReader.ReadInt32();

            // Rejects a negative length and any block that would run past _dataEndPos.
            if (_dataLen < 0 || _dataStartPos + _dataLen > _dataEndPos)
            {
                _log.Debug("PacketPrepareJoinGame.Read: target={0} {1} - invalid join data size {2}. ignoring.",
                    targetID, player.NetInfo.DisplayName, _dataLen);
                return false;
            }
            
            lock (_joinData)
            {
                _joinData.Position = 0;
                // SetLength grows the stream so GetBuffer exposes at least _dataLen bytes, and the
                // copy fills them from the byte after the length prefix.
                _joinData.SetLength(_dataLen);
                _joinData.Position = 0;
                _log.Debug($" size={_dataLen}");
                packetReader.Read(_joinData.GetBuffer(), 0, _dataLen);
            }

            // Seeks to the block's end as measured from its start, so any fields after the block
            // are read from the right place regardless of how many bytes Read returned.
            packetReader.BaseStream.Position = _dataStartPos + _dataLen;

            JoinReady = true;

            return true;
        }
    }
}
