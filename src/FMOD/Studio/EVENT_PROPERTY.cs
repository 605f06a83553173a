namespace FMOD.Studio
{
	/// <summary>
	/// Values are implicit from 0 and MAX is 6, the property count. Add new properties before MAX,
	/// because reordering shifts every value.
	/// </summary>
	public enum EVENT_PROPERTY : int
	{
		CHANNELPRIORITY,    /* Priority to set on low level channels created by this event instance. */
		SCHEDULE_DELAY,     /* The timeline cursor will wait this amount of time in milliseconds after starting before triggering the first instruction in the timeline. */
		SCHEDULE_LOOKAHEAD, /* The timeline cursor will stay ahead of the audible cursor by at least this amount in milliseconds. */
		MINIMUM_DISTANCE,   /* Override for the 3D panner's minimum distance. */
		MAXIMUM_DISTANCE,   /* Override for the 3D panner's maximum distance. */
		COOLDOWN,		    /* How long to ignore this event after being triggered when triggering via a named trigger. */
	    MAX					/* Maximum number of event properties. */
	}
}
