/*
 * Public input carrying the allowed platform IDs as unsigned integers.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetAllowedPlatformIdsOptions
	{
		public uint[] AllowedPlatformIds { get; set; }
	}
}
