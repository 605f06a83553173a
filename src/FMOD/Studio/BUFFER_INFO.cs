namespace FMOD.Studio
{
	public struct BUFFER_INFO
	{
		public int   currentusage;    /* [out] Current number of bytes allocated from the pool. */
		public int   peakusage;       /* [out] Maximum number of bytes allocated from the pool. */
		public int   capacity;        /* [out] Total size of the pool. */
		/// <summary>
		/// The average stall is stalltime / stallcount. Check for 0 and for the -1 marker first.
		/// </summary>
		public int   stallcount;      /* [out] Number of times an allocation has stalled waiting for buffer space. Will be set to -1 when statistics have not been enabled. */
		public float stalltime;       /* [out] Time spent stalled in milliseconds. Will be set to -1 when statistics have not been enabled. */
	}
}
