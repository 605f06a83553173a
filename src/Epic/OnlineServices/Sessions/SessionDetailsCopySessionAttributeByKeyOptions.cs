namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Input parameters for the @ref SessionDetailsInterface.CopySessionAttributeByKey function.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsCopySessionAttributeByKeyOptions']/*" />
	public struct SessionDetailsCopySessionAttributeByKeyOptions
	{
		/// <summary>
		/// Session attribute key to retrieve from the session
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsCopySessionAttributeByKeyOptions.AttrKey']/*" />
		public Utf8String AttrKey { get; set; }
	}
}
