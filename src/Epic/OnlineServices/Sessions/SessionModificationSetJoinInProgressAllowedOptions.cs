/*
 * Public input holding a flag for whether joining mid-session is allowed.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationSetJoinInProgressAllowedOptions
	{
		public bool AllowJoinInProgress { get; set; }
	}
}
