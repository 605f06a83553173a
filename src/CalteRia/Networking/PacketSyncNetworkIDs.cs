/*
 * Synchronises player network ids through PlayerManager.WritePacket and ReadPacket.
 */
using CalteRia.Messaging;
using CalteRia.Player;
using System.IO;

namespace CalteRia.Networking;

public class PacketSyncNetworkIDs : PacketBase
{
  public override void Write(BinaryWriter i_packetWriter, object i_data)
  {
    base.Write(i_packetWriter, i_data);
    
    PlayerManager.Singleton.WritePacket(i_packetWriter);
  }

  public override bool Read(BinaryReader i_packetReader)
  {
    // If no data follows, the host sends message type 2 locally. Returning false then makes
    // PacketManager skip the packet.
    if (i_packetReader.BaseStream.Position >= _dataEndPos)
    {
      if (NetworkManagerBase.Singleton.IsHost)
      {
        MessageSystem.Singleton.SendMessage(null, 2, null, false, false);
      }
      return false;
    }

    PlayerManager.Singleton.ReadPacket(i_packetReader);

    return true;
  }
}
