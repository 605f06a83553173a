/*
 * Holds two Epic account IDs, a local user and a target user, as options for accepting an invite.
 */
namespace Epic.OnlineServices.Friends
{
	public struct AcceptInviteOptions
	{
		public EpicAccountId LocalUserId { get; set; }

		public EpicAccountId TargetUserId { get; set; }
	}
}
