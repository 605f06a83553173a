namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Input parameters for the @ref SessionsInterface.QueryInvites function.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.QueryInvitesOptions']/*" />
	public struct QueryInvitesOptions
	{
		/// <summary>
		/// ProductUserId of the local user for whom to query their invites
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.QueryInvitesOptions.LocalUserId']/*" />
		public ProductUserId LocalUserId { get; set; }
	}
}
