/*
 * Replicates a GameObject2d's state through NetworkHelper. Read refuses the packet until a game
 * sync has been received, and also refuses it while the context is frozen.
 */
using System.IO;
using CalteRia.Context;
using CalteRia.Scene;

namespace CalteRia.System.Networking
{
	public class PacketGameObject : PacketBase
	{
		public override bool IsChannelSensitive => true;

		public override void Write(BinaryWriter packetWriter, object data)
		{
			base.Write(packetWriter, data);

			var go = (GameObject2d) data;
			NetworkHelper.WriteGameObject(packetWriter, go, false);
		}

		public override bool Read(BinaryReader packetReader)
		{
			if (!NetworkManagerBase.Singleton.ReceivedGameSync || ContextManager.Singleton.FreezeContext)
			{
				return false;
			}

			return NetworkHelper.ReadGameObject(packetReader, false);
		}
	}
}
