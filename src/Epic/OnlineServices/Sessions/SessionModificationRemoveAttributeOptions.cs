/*
 * Public input naming the session attribute key to remove.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationRemoveAttributeOptions
	{
		public Utf8String Key { get; set; }
	}
}
