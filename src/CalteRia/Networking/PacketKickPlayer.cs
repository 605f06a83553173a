/*
 * Sends a single byte player id. On receipt, PacketManager.KickPlayer acts on it, but only when
 * that id belongs to the local player.
 */
using System.IO;
using CalteRia.Player;

namespace CalteRia.Networking;

public class PacketKickPlayer : PacketBase
{
  public override void Write(BinaryWriter packetWriter, object data)
  {
    base.Write(packetWriter, data);
    
    // The data must be a boxed byte; unboxing an int here would throw.
    byte playerId = (byte)data;
    packetWriter.Write(playerId);
  }

  public override bool Read(BinaryReader _packetReader)
  {
    byte playerId = _packetReader.ReadByte();

    NetworkManagerBase.Singleton.PacketMan.KickPlayer(playerId);

    return true;
  }
}
