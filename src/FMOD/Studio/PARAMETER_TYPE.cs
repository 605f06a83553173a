namespace FMOD.Studio
{
	/// <summary>
	/// Values are implicit from 0 and MAX is 10, the type count. Add new kinds before MAX and never
	/// reorder.
	/// </summary>
	public enum PARAMETER_TYPE : int
	{
		GAME_CONTROLLED,             /* Controlled via the API. */
		AUTOMATIC_DISTANCE,          /* Distance between the event and the listener. */
		AUTOMATIC_EVENT_CONE_ANGLE,  /* Angle between the event's forward vector and the vector pointing from the event to the listener. [0, 180] degrees. */
		AUTOMATIC_EVENT_ORIENTATION, /* The horizontal angle between the event's forward vector and the listener's forward vector. [-180, 180] degrees. */
		AUTOMATIC_DIRECTION,         /* Angle between the listener's forward vector and the vector pointing from the listener to the event. [-180, 180] degrees. */
		AUTOMATIC_ELEVATION,         /* The vertical angle between the listener's XZ plane and the position of the event. [-90, 90] degrees. */
		/// <summary>
		/// This one is mapped to [0, 1] rather than degrees, so do not compare it directly with the
		/// angle types above.
		/// </summary>
		AUTOMATIC_LISTENER_ORIENTATION, /* Horizontal angle between the listener's forward vector and the world forward vector, mapped to [0, 1]. */
		AUTOMATIC_SPEED,             /* Speed of listener relative to event, mapped to [0, inf] metres per second. */
        AUTOMATIC_SPEED_ABSOLUTE,    /* Speed of listerner, mapped to [0, inf] metres per second. */
        AUTOMATIC_DISTANCE_NORMALIZED, /* Distance between the event and the listener, normalized by the attenuation range. */
		MAX,							/* Maximum number of parameter types supported. */
	}
}
