/*
 * Names the local user whose invites are to be queried.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct QueryInvitesOptions
	{
		public ProductUserId LocalUserId { get; set; }
	}
}
