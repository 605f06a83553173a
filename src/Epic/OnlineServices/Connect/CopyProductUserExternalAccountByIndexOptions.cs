namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CopyProductUserExternalAccountByIndex" /> function.
	/// </summary>
	public struct CopyProductUserExternalAccountByIndexOptions
	{
		/// <summary>
		/// User whose external account information should be returned.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
		/// <summary>
		/// The index of the account being retrieved, less than :: EOS_Connect_GetProductUserExternalAccountCount
		/// </summary>
		public uint ExternalAccountInfoIndex { get; set; }
	}
}
