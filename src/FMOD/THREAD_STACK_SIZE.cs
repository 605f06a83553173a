namespace FMOD
{
	/// <summary>
	/// Sizes are in bytes, e.g. MIXER is 80 * 1024 = 81920. Several members share a value, so
	/// ToString on a shared value may return any of those names.
	/// </summary>
	public enum THREAD_STACK_SIZE : uint
	{
		DEFAULT = 0,					/* Default platform stack size.*/
		MIXER = (80*1024),				/* Mixer thread stack size.*/
		FEEDER = (16*1024),				/* Feeder thread stack size.*/
		STREAM = (96*1024),				/* Stream thread stack size.*/
		FILE = (64*1024),				/* File thread stack size. */
		NONBLOCKING = (112*1024),		/* Asynchronous I/O thread stack size. */
		RECORD = (16*1024),				/* Record thread stack size. */
		GEOMETRY = (48*1024),			/* Geometry thread stack size. */
		PROFILER = (128*1024),			/* Profiler worker thread stack size. */
		STUDIO_UPDATE = (96*1024),		/* Studio update thread stack size. */
		STUDIO_LOAD_BANK = (96*1024),	/* Studio bank load thread stack size. */
		STUDIO_LOAD_SAMPLE = (96*1024),	/* Studio sample load thread stack size. */
		CONVOLUTION1 = (16*1024),		/* Convolution thread1 stack size. */	
		CONVOLUTION2 = (16*1024),		/* Convolution thread2 stack size. */	
	}
}
