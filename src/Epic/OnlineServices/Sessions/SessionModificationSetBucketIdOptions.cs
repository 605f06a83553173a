/*
 * Public input carrying the bucket ID string to set on a session.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetBucketIdOptions
	{
		public Utf8String BucketId { get; set; }
	}
}
