namespace FMOD.Studio
{
	/// <summary>
	/// Holds one BUFFER_INFO per pool, filled in as out data.
	/// </summary>
	public struct BUFFER_USAGE
	{
		public BUFFER_INFO studiocommandqueue; /* [out] Studio command queue. */
		public BUFFER_INFO studiohandle;       /* [out] Studio handle storage. */
	}
}
