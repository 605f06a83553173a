using System;

namespace FMOD.Studio
{
    [Flags]
	public enum COMMANDREPLAY_FLAGS : uint
	{
        /// <summary>
        /// The flags are single bits and combine, e.g. SKIP_CLEANUP | FAST_FORWARD is 0x3.
        /// </summary>
        NORMAL = 0x00000000,   /* Default behavior. */
        SKIP_CLEANUP = 0x00000001,   /* Leave all instances and loaded banks as they were at the end of the replay, do not attempt to clean up.  This can be used in conjunction with seeking the replay to inspect specific frames. */
        FAST_FORWARD = 0x00000002,   /* Do not perform actual mixing during seek operations. */
        SKIP_BANK_LOAD = 0x00000004    /* Do not load any banks during the playback of the command replay. */
	}
}
