namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CopyProductUserExternalAccountByAccountType" /> function.
	/// </summary>
	public struct CopyProductUserExternalAccountByAccountTypeOptions
	{
		/// <summary>
		/// User whose external account information should be returned.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
		/// <summary>
		/// The type of account being queried.
		/// </summary>
		public ExternalAccountType AccountIdType { get; set; }
	}
}
