/*
 * Public input naming the local user who runs the session search.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchFindOptions
	{
		public ProductUserId LocalUserId { get; set; }
	}
}
