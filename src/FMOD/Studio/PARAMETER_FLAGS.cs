using System;

namespace FMOD.Studio
{
    [Flags]
	public enum PARAMETER_FLAGS : uint
	{
		READONLY  = 0x00000001,  /* The parameter value cannot be changed from the public API.  This is used to prevent sound designers from breaking bindings in data-driven parameters. */
        AUTOMATIC = 0x00000002,  /* The parameter value is controlled by FMOD Studio. */
        GLOBAL    = 0x00000004,  /* The parameter is not local to the event instance. */
        DISCRETE  = 0x00000008,  /* The parameter is distinguished by discrete values, which are represented by labels. */
        LABELED   = 0x00000010,  /* The parameter is distinguished by discrete values, which are represented by labels. */
	}
}
