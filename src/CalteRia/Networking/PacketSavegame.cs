/*
 * Sends a player's save. It writes the player's unique net id, or -1 when it is missing, followed
 * by the save data. Read applies the data to the matching remote player and marks that player as
 * updated.
 */
using CalteRia.Player;
using CalteRia.Utilities;
using System.IO;

namespace CalteRia.Networking;

internal class PacketSavegame : PacketBase
{
  public override void Write(BinaryWriter packetWriter, object data)
  {
    base.Write(packetWriter, data);
    PlayerInfo playerInfo = (PlayerInfo)data;
    Assert.Throw(playerInfo != null && playerInfo.NetInfo != null, "Bad player info or net info.");
    packetWriter.Write((playerInfo?.NetInfo?.GetUniqueID()) ?? -1);
    Assert.Throw(playerInfo != null && playerInfo.Save != null, "Bad player info or save info.");
    playerInfo?.Save?.WritePacket(packetWriter, playerInfo);
  }

  public override bool Read(BinaryReader packetReader)
  {
    int playerId = packetReader.ReadInt32();

    PlayerInfo player = PlayerManager.Singleton.GetPlayerByNetInfo(playerId);

    // Returning false here makes PacketManager skip the save bytes, so data for the local player,
    // or for an unknown one, is never read.
    if (player?.Save == null || player.IsLocalPlayer)
    {
      return false;
    }

    player.Save.ReadPacket(packetReader);
		player.NetworkUpdated = true;

    return true;
  }
}
