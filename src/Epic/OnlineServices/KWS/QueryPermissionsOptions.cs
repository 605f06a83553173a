/*
 * Options naming the local user whose permissions are queried.
 */
namespace Epic.OnlineServices.KWS
{
	public struct QueryPermissionsOptions
	{
		public ProductUserId LocalUserId { get; set; }
	}
}
