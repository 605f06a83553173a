/*
 * Public input carrying the session ID string for the search.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchSetSessionIdOptions
	{
		public Utf8String SessionId { get; set; }
	}
}
