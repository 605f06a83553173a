namespace Epic.OnlineServices.TitleStorage
{
	/// <summary>
	/// Input params for Title Storage Delete Cache operation
	/// </summary>
	public struct DeleteCacheOptions
	{
		/// <summary>
		/// The Product User ID of the local user whose local cache to clear any downloaded files for.
		///
		/// This assumes that the product user is logged in and holds a valid cache for the specific user (optional).
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}
}
