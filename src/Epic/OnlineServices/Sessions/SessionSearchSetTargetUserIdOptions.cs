/*
 * Public input naming the target user ID for the search.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchSetTargetUserIdOptions
	{
		public ProductUserId TargetUserId { get; set; }
	}
}
