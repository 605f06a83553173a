namespace Epic.OnlineServices.TitleStorage
{
	/// <summary>
	/// Input structure for the <see cref="TitleStorageInterface.GetFileMetadataCount" /> method.
	/// </summary>
	public struct GetFileMetadataCountOptions
	{
		/// <summary>
		/// The Product User ID of the local user whose local cache to get file metadata for.
		///
		/// This assumes that the product user is logged in and holds a valid cache for the specific user (optional).
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}
}
