namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Input parameters for the @ref SessionsInterface.RegisterPlayers function
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RegisterPlayersOptions']/*" />
	public struct RegisterPlayersOptions
	{
		/// <summary>
		/// Session name of local session for which to register players
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RegisterPlayersOptions.SessionName']/*" />
		public Utf8String SessionName { get; set; }

		/// <summary>
		/// List of users to register with the session
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RegisterPlayersOptions.PlayersToRegister']/*" />
		public ProductUserId[] PlayersToRegister { get; set; }
	}
}
