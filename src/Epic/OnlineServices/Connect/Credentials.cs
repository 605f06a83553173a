namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// The details that make up an external ID token.
	/// </summary>
	public struct Credentials
	{
		/// <summary>
		/// The token from the external authentication method.
		/// </summary>
		public Utf8String Token { get; set; }
		/// <summary>
		/// The type of authentication method that the token is from.
		/// </summary>
		public ExternalCredentialType Type { get; set; }
	}
}
