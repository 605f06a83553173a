/*
 * Sends a message-system message to peers and replays it locally on arrival. The wire body is a
 * type byte, the sender reference, and a flag followed by the receiver reference when one is set.
 * It ends with an extra-info type byte, which is 0 when there is none, followed by the extra-info
 * body if any. PacketMessageInfo is the payload passed to Write. Read rebuilds the pieces and
 * delivers them through MessageSystem, to the named receiver when one was sent and otherwise as a
 * general message.
 */
using System.IO;
using NLog;
using CalteRia.Data;
using CalteRia.Messaging;
using CalteRia.Scene;
using Syriren.System.Utilities;

namespace CalteRia.System.Networking
{
	public struct PacketMessageInfo
	{
		public GameObject2d Sender { get; set; }

		/// <summary>
		/// Is this different from Sender? Yes. It's possible to specify who to send to
		/// on the remote end. So we don't have to send a message to every single object
		/// that needs a message.
		/// </summary>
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

			PacketMessageInfo pmi = (PacketMessageInfo) data;
			// The message type travels as a single byte, so values above 255 trip the assertion.
			Assert.Throw(pmi.MessageType <= byte.MaxValue, "MessageType is too large for byte.");
			packetWriter.Write((byte) pmi.MessageType);

			NetworkHelper.WriteGORef(packetWriter, pmi.Sender);
			bool hasSendTo = pmi.SendTo != null;
			packetWriter.Write(hasSendTo);
			if (hasSendTo)
			{
				NetworkHelper.WriteGORef(packetWriter, pmi.SendTo);
			}
			bool hasExtraInfo = pmi.ExtraInfo != null;
			// A type byte of 0 marks a message with no extra info.
			packetWriter.Write(hasExtraInfo ? pmi.ExtraInfo.ExtraInfoType : (byte)0);
			if (hasExtraInfo)
			{
				pmi.ExtraInfo.WritePacket(packetWriter);
			}
		}

		public override bool Read(BinaryReader packetReader)
		{
			int messageType = packetReader.ReadByte();
			GameObject2d sender = NetworkHelper.ReadGORef(packetReader, null);
			bool hasSendTo = packetReader.ReadBoolean();
			// ReadGORef fills receiverRef, so a receiver that cannot be resolved can still be
			// named in the log.
			NetworkHelper.GORefInfo receiverRef = new NetworkHelper.GORefInfo();
			GameObject2d sendTo = hasSendTo ? NetworkHelper.ReadGORef(packetReader, receiverRef) : null;
			
			_log.Debug("PacketMessage.Read type={0} sender={1} receiver={2}", GameInfoBase.Singleton.GetMessageTypeString(messageType), sender, hasSendTo ? (sendTo?.ToString() ?? string.Format("<UNRESOLVED: {0}>", receiverRef)) : "NULL");

			byte eiType = packetReader.ReadByte();
			// The extra-info body is read only when CreateExtraInfo returns an object for the
			// received type byte.
			NetworkMessageExtraInfo extraInfo = NetworkMessageSystemBase.Singleton.CreateExtraInfo(eiType);
			if (extraInfo != null)
			{
				extraInfo.ReadPacket(packetReader);
			}

			// If a receiver was named but could not be found locally, the message is dropped with
			// a warning rather than sent as a general message.
			if (hasSendTo)
			{
				if (sendTo != null)
				{
					MessageSystem.Singleton.SendMessageTo(sender, sendTo, messageType, extraInfo, false, false);
				}
				else
				{
					_log.Warn("Unresolved message receiver in PacketMessage.Read: {0}", receiverRef);
				}
			}
			else
			{
				MessageSystem.Singleton.SendMessage(sender, messageType, extraInfo, false, false);
			}

			// Read returns true even when the message is dropped, since its whole body has been
			// consumed.
			return true;
		}
	}
}
