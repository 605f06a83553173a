/*
 * Carries one byte, the ID of the player to kick. Read consumes that byte and looks up the player.
 */
using System.IO;

namespace CalteRia.System.Networking
{
	public class PacketKickPlayer : PacketBase
	{
		public override void Write(BinaryWriter packetWriter, object data)
		{
			base.Write(packetWriter, data);
			// data must be a boxed byte. A boxed int would throw when unboxed.
			var id = (byte) data;
			packetWriter.Write(id);
		}

		public override bool Read(BinaryReader _packetReader)
		{
			byte id = _packetReader.ReadByte();

			PlayerManager.Singleton.GetPlayerByID(id);

			return true;
		}
	}
}
