/*
 * Holds the local product user ID and the new parent email address as options.
 */
namespace Epic.OnlineServices.KWS
{
	public struct UpdateParentEmailOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String ParentEmail { get; set; }
	}
}
