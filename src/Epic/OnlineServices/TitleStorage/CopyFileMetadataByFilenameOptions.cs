namespace Epic.OnlineServices.TitleStorage
{
	/// <summary>
	/// Input structure for the <see cref="TitleStorageInterface.CopyFileMetadataByFilename" /> method; contains all options for copying file metadata.
	/// </summary>
	public struct CopyFileMetadataByFilenameOptions
	{
		/// <summary>
		/// The Product User ID of the local user.
		///
		/// This assumes that the product user is logged in and holds a valid cache for the specific user (optional).
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
		/// <summary>
		/// The name associated with the title storage file to retrieve metadata.
		/// </summary>
		public Utf8String Filename { get; set; }
	}
}
