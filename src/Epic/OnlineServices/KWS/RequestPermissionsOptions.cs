namespace Epic.OnlineServices.KWS
{
	/// <summary>
	/// Names the local user and the UTF-8 permission keys to request for them.
	/// </summary>
	public struct RequestPermissionsOptions
	{
		/// <summary>
		/// The local user who we are requesting for
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// List of permission keys to request
		/// </summary>
		public Utf8String[] PermissionKeys { get; set; }
	}
}
