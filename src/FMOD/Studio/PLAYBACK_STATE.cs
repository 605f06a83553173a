namespace FMOD.Studio
{
	/// <summary>
	/// PLAYING is 0, so a zero-initialized value reads as playing, not stopped.
	/// </summary>
	public enum PLAYBACK_STATE : int
	{
		PLAYING,        /* Playing or loading. */
		SUSTAINING,     /* Keyed off, but still playing. */
		STOPPED,        /* Not playing. */
		STARTING,       /* Start was called but actual playback is delayed by the application (e.g. in low bandwidth situations) */
		STOPPING        /* Stop was called but actual playback has not stopped (because ALLOWFADEOUT is true or timeline is still active) */
	};
}
