namespace FMOD
{
	/// <summary>
	/// Values are implicit from 0, so reordering shifts every value. MAX (13) counts the thread
	/// types, so add new types before it.
	/// </summary>
	public enum THREAD_TYPE : int
	{
		MIXER,              /* Mixer thread.*/
		FEEDER,             /* Feeder thread (for platforms that decode audio data themselves). */
		STREAM,             /* Stream thread. */
		FILE,               /* File thread. */
		NONBLOCKING,        /* I/O thread for asynchronous I/O */
		RECORD,             /* Record thread. */
		GEOMETRY,           /* Geometry processing thread. */
		PROFILER,           /* Profiler communication thread. */
		STUDIO_UPDATE,      /* Studio::System::update thread. */
		STUDIO_LOAD_BANK,   /* Studio loading of sample data. */
		STUDIO_LOAD_SAMPLE, /* Studio background definition/sample data loading. */
		CONVOLUTION1,       /* Convolution thread 1. */
		CONVOLUTION2,       /* Convolution thread 2. */
		MAX,                /* Maximum number of thread types supported. */
	}
}
