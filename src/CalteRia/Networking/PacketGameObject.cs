using CalteRia.Context;
using CalteRia.Helper;
using CalteRia.Utilities;
using System.IO;

namespace CalteRia.Networking;

public class PacketGameObject : PacketBase
{
  public override bool IsChannelSensitive => true;

  public override void Write(BinaryWriter packetWriter, object data)
  {
    base.Write(packetWriter, data);

    GameObject2d gameObject = (GameObject2d)data;

    NetworkHelper.WriteGameObject(packetWriter, gameObject, false);
  }

  public override bool Read(BinaryReader packetReader)
  {
    // Make sure this doesn't at the same time on all machines or they will processed all the changes already sent by the host at the sync point
    if (!NetworkManagerBase.Singleton.ReceivedGameSync || ContextManager.Singleton.FreezeContext)
    {
      // Returning false makes PacketManager skip the body, so object updates that arrive before
      // the game sync or while the context is frozen are dropped, not held.
      return false;
    }

    return NetworkHelper.ReadGameObject(packetReader, false);
  }
}
