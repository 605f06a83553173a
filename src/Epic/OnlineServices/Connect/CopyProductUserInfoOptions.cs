namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CopyProductUserInfo" /> function.
	/// </summary>
	public struct CopyProductUserInfoOptions
	{
		/// <summary>
		/// The product user ID of the player to retrieve external account info for.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
	}
}
