/*
 * Options naming the local user and the uint index of the permission to copy.
 */
namespace Epic.OnlineServices.KWS
{
	public struct CopyPermissionByIndexOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public uint Index { get; set; }
	}
}
