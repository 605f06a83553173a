/*
 * Carries a game message across the network. The sender and the message type are always sent. The
 * receiver is optional and is flagged by a bool. Any extra info follows its type byte, where 0
 * means none. Read consumes the fields in the same order as Write. It rebuilds the extra info
 * through CreateExtraInfo, then delivers the message either to the named receiver or without one.
 */
using CalteRia.Helper;
using CalteRia.Messaging;
using CalteRia.Utilities;
using System.IO;

namespace CalteRia.Networking;

public struct PacketMessageInfo
{
  public GameObject2d Sender { get; set; }
  public GameObject2d SendTo { get; set; }

  public int MessageType { get; set; }

  public NetworkMessageExtraInfo ExtraInfo { get; set; }

  public PacketMessageInfo(GameObject2d sender, GameObject2d sendTo, int messageType, NetworkMessageExtraInfo extraInfo = null)
  {
    Sender = sender;
    SendTo = sendTo;
    MessageType = messageType;
    ExtraInfo = extraInfo;
  }
}

public class PacketMessage : PacketBase
{
  public override bool IsChannelSensitive => true;

  public override void Write(BinaryWriter packetWriter, object data)
  {
    base.Write(packetWriter, data);

    PacketMessageInfo info = (PacketMessageInfo)data;

    // The message type is sent as a single byte, so values above 255 are refused before the cast
    // would cut them down.
    Assert.Throw(info.MessageType <= byte.MaxValue, "MessageType is too large for byte.");
    packetWriter.Write((byte)info.MessageType);

    NetworkHelper.WriteGORef(packetWriter, info.Sender);

    bool hasSendTo = info.SendTo != null;
    packetWriter.Write(hasSendTo);
    if (hasSendTo)
    {
      NetworkHelper.WriteGORef(packetWriter, info.SendTo);
    }

    bool hasExtraInfo = info.ExtraInfo != null;
    // A zero byte is written even when there is no extra info, so Read always finds this byte in
    // the same place.
    packetWriter.Write(hasExtraInfo ? info.ExtraInfo.ExtraInfoType : (byte)0);
    if (hasExtraInfo)
    {
      info.ExtraInfo.WritePacket(packetWriter);
    }


  }

  public override bool Read(BinaryReader packetReader)
  {
    int messageType = packetReader.ReadByte();
    GameObject2d sender = NetworkHelper.ReadGORef(packetReader, null);

    bool hasSendTo = packetReader.ReadBoolean();
    // refInfo is filled by ReadGORef so that a receiver which cannot be resolved can still be
    // named in the log and the warning.
    NetworkHelper.GORefInfo refInfo = new NetworkHelper.GORefInfo();
    GameObject2d sendTo = hasSendTo ? NetworkHelper.ReadGORef(packetReader, refInfo) : null;

    _log.Debug("PacketMessage.Read type={0} sender={1} receiver={2}", Data.GameInfoBase.Singleton.GetMessageTypeString(messageType), sender, hasSendTo ? (sendTo?.ToString() ?? $"<UNRESOLVED: {refInfo}>") : "NULL");

    byte extraInfoType = packetReader.ReadByte();
    NetworkMessageExtraInfo extraInfo = NetworkMessageSystemBase.Singleton.CreateExtraInfo(extraInfoType);

    // Extra data is read only when CreateExtraInfo returned an object for this type byte.
    extraInfo?.ReadPacket(packetReader);

    // A named receiver that cannot be resolved drops the message with a warning, and the packet
    // still counts as read.
    if (hasSendTo)
    {
      if (sendTo != null)
      {
        MessageSystem.Singleton.SendMessageTo(sender, sendTo, messageType, extraInfo, false, false);
      }
      else
      {
        _log.Warn("Unresolved message receiver in PacketMessage.Read: {0}", refInfo);
      }
    }
    else
    {
      MessageSystem.Singleton.SendMessage(sender, messageType, extraInfo, false, false);
    }

    return true;
  }
}
