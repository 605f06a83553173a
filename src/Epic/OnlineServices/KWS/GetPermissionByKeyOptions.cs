/*
 * Options naming the local user and the UTF-8 key of one permission.
 */
namespace Epic.OnlineServices.KWS
{
	public struct GetPermissionByKeyOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String Key { get; set; }
	}
}
