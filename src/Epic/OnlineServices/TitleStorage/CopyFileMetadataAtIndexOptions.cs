namespace Epic.OnlineServices.TitleStorage
{
	/// <summary>
	/// Input structure for the <see cref="TitleStorageInterface.CopyFileMetadataAtIndex" /> method; contains all options for copying file metadata.
	/// </summary>
	public struct CopyFileMetadataAtIndexOptions
	{
		/// <summary>
		/// The Product User ID of the local user.
		///
		/// This assumes that the product user is logged in and holds a valid cache for the specific user (optional).
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
		/// <summary>
		/// The index to retrieve a file's metadata from.
		/// </summary>
		public uint Index { get; set; }
	}
}
