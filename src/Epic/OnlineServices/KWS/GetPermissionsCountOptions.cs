namespace Epic.OnlineServices.KWS
{
	/// <summary>
	/// Takes only the local user; no key or index is involved here.
	/// </summary>
	public struct GetPermissionsCountOptions
	{
		/// <summary>
		/// The local user who's permissions we are querying
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}
}
