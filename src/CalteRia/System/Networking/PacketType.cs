/*
 * Network packet kinds covering sync, control, messaging and voice; Custom equals Count (17), so
 * extended packet types number from 17.
 */
using Microsoft.Xna.Framework;
using CalteRia.Game;

namespace CalteRia.System.Networking
{
	public enum PacketType
	{
		KeepAlive,
		Ping,
		PlayerReady,
		PrepareJoinGame,
		RequestSyncGame,
		SyncGame,
		GameObject,
		ObjectSpawned,
		Message,
		Savegame,
		PlayerInfo,
		SynchPlayerManager,
		KickPlayer,
		VoiceChat,
		ContextMessage,
		RequestGuestJoin,
		RefreshGameInfo,
		Count,
		Custom = Count
	}
}
