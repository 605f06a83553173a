/*
 * Public input holding a flag for whether the session permits invites.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetInvitesAllowedOptions
	{
		public bool InvitesAllowed { get; set; }
	}
}
