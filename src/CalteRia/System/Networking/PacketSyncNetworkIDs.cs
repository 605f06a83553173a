/*
 * The body is PlayerManager's own serialization.
 */
using System.IO;
using Syriren.System.Utilities;
using CalteRia.Context;
using CalteRia.Messaging;

namespace CalteRia.System.Networking
{
	public class PacketSyncNetworkIDs : PacketBase
	{
		public override void Write(BinaryWriter i_packetWriter, object i_data)
		{
			base.Write(i_packetWriter, i_data);
			PlayerManager.Singleton.WritePacket(i_packetWriter);
		}

		public override bool Read(BinaryReader i_packetReader)
		{
			// A packet with an empty body is not passed to PlayerManager. On the host it raises a
			// ServerReady message instead, and Read returns false.
			if (i_packetReader.BaseStream.Position >= _dataEndPos)
			{
				if (NetworkManagerBase.Singleton.IsHost)
				{
					MessageSystem.Singleton.SendMessage(null, (int)MessageType.ServerReady, null, false, false);
				}
				return false;
			}

			PlayerManager.Singleton.ReadPacket(i_packetReader);

			return true;
		}
	}
}
