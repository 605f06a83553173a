/*
 * Public input carrying the host address string to set on a session.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetHostAddressOptions
	{
		public Utf8String HostAddress { get; set; }
	}
}
