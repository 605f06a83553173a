using System;

namespace FMOD.Studio
{
    [Flags]
	public enum COMMANDCAPTURE_FLAGS : uint
	{
        /// <summary>
        /// NORMAL is zero. HasFlag(NORMAL) is true for any value, so test it by equality.
        /// </summary>
        NORMAL                  = 0x00000000,   /* Default behavior. */
        FILEFLUSH               = 0x00000001,   /* Call OS file flush after writing each command.  Guarantees that the file is up-to-date if FMOD unexpectedly crashes.  May have performance impact. */
        SKIP_INITIAL_STATE      = 0x00000002,   /* Do not write out the initial state of the Studio system.  Allows a file with only the commands issued after the Studio system was initialized.  This will prevent the capture file from being playable from the start.  Can be used in scenarios where you need smaller capture sizes and can ensure recordCommands is called all over again when replaying but after Studio is initialized. */
	}
}
