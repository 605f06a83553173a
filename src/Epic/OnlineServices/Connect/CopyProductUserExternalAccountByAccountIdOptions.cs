namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CopyProductUserExternalAccountByAccountId" /> function.
	/// </summary>
	public struct CopyProductUserExternalAccountByAccountIdOptions
	{
		/// <summary>
		/// User whose external account information should be returned.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
		/// <summary>
		/// The account ID field being referenced
		/// </summary>
		public Utf8String AccountId { get; set; }
	}
}
