namespace FMOD.Studio
{
	/// <summary>
	/// The fields are ints, so each count is capped at int.MaxValue, 2147483647.
	/// </summary>
	public struct MEMORY_USAGE
	{
		public int  exclusive;      /* [out] Memory usage for data exclusive to this object. */
		public int  inclusive;      /* [out] Memory usage for data shared between multiple objects, counted once. */
		public int  sampledata;     /* [out] Sample data. */
	}
}
