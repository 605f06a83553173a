/*
 * Public input choosing the session's permission level from OnlineSessionPermissionLevel.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetPermissionLevelOptions
	{
		public OnlineSessionPermissionLevel PermissionLevel { get; set; }
	}
}
