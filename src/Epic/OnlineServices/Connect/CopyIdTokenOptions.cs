namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CopyIdToken" /> function.
	/// </summary>
	public struct CopyIdTokenOptions
	{
		/// <summary>
		/// The Product User ID value that specifies whose ID Token is being requested.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}
}
