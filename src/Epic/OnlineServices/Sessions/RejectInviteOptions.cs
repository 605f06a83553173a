namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Input parameters for the @ref SessionsInterface.RejectInvite function.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RejectInviteOptions']/*" />
	public struct RejectInviteOptions
	{
		/// <summary>
		/// ProductUserId of the local user rejecting the invite
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RejectInviteOptions.LocalUserId']/*" />
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Invite ID of a particular session invite to reject
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RejectInviteOptions.InviteId']/*" />
		public Utf8String InviteId { get; set; }
	}
}
