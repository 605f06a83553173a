/*
 * Registers a packet that carries no data of its own and whose Read always succeeds;
 * DelayNextRequestTime is 5.
 */
using CalteRia.Messaging;
using CalteRia.Utilities;
using System.IO;

namespace CalteRia.Networking;

public class PacketKeepAlive : PacketBase
{
  protected override float DelayNextRequestTime => 5;

  public override bool Read(BinaryReader packetReader)
  {
    return true;
  }
}
