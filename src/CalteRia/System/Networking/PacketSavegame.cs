/*
 * Write sends the player's net unique ID, or -1 if the player or net info is missing after the
 * asserts, followed by the save's own serialization. Read applies the save only to a known remote
 * player that has one.
 */
using System.IO;
using CalteRia.Context;
using Syriren.System.Utilities;

namespace CalteRia.System.Networking
{
	/// <summary>
	/// Forces another client to load a savegame into their client.
	/// </summary>
	class PacketSavegame : PacketBase
	{
		public override void Write(BinaryWriter packetWriter, object data)
		{
			base.Write(packetWriter, data);
			var playerInfo = (PlayerInfo)data;
			Assert.Throw(playerInfo != null && playerInfo.NetInfo != null, "Bad player info or net info.");
			packetWriter.Write(playerInfo?.NetInfo?.GetUniqueID() ?? -1);
			Assert.Throw(playerInfo != null && playerInfo.Save != null, "Bad player info or save info.");
			playerInfo?.Save?.WritePacket(packetWriter, playerInfo);
		}

		public override bool Read(BinaryReader packetReader)
		{
			var netId = packetReader.ReadInt32();
			PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(netId);
			// Read returns false for an unknown player, a player without a save or the local
			// player, and in those cases the save bytes are left unread.
			if (playerInfo != null && playerInfo.Save != null && !playerInfo.IsLocalPlayer)
			{
				playerInfo.Save.ReadPacket(packetReader);
				playerInfo.NetworkUpdated = true;
				return true;
			}
			return false;
		}
	}
}
