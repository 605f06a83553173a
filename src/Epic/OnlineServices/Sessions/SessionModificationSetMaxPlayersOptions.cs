/*
 * Public input giving the session's maximum player count as an unsigned integer.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetMaxPlayersOptions
	{
		public uint MaxPlayers { get; set; }
	}
}
