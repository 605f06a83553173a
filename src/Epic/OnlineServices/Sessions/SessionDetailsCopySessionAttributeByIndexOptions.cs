namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Input parameters for the @ref SessionDetailsInterface.CopySessionAttributeByIndex function.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsCopySessionAttributeByIndexOptions']/*" />
	public struct SessionDetailsCopySessionAttributeByIndexOptions
	{
		/// <summary>
		/// Session attribute index to retrieve from the session
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsCopySessionAttributeByIndexOptions.AttrIndex']/*" />
		public uint AttrIndex { get; set; }
	}
}
