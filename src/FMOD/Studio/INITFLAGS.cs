using System;

namespace FMOD.Studio
{
    [Flags]
	public enum INITFLAGS : uint
	{
		/// <summary>
		/// NORMAL is zero, so HasFlag cannot test for it.
		/// </summary>
		NORMAL					= 0x00000000,			/* Initialize normally */
		LIVEUPDATE				= 0x00000001,			/* Enable live update */
		ALLOW_MISSING_PLUGINS	= 0x00000002,			/* Load banks even if they reference plugins that have not been loaded */
		SYNCHRONOUS_UPDATE		= 0x00000004,			/* FMOD Studio will not internally create a thread and instead requires Studio::System::Update to be called manually. */
		DEFERRED_CALLBACKS		= 0x00000008,			/* All event callbacks will be deferred until Studio::System::Update is called. */
		/// <summary>
		/// Bank loading is spread over update calls. Combined with SYNCHRONOUS_UPDATE, loading only
		/// advances while the game keeps calling update.
		/// </summary>
		LOAD_FROM_UPDATE	    = 0x00000010,			/* Load bank CPU usage will be spread out over multiple Studio::System::Update calls, use Studio::System::getBankLoadState to check for load completion. */
		MEMORY_TRACKING		    = 0x00000020,			/* Enable detailed memory usage statistics. Reported memory usage will match asset memory hints. Some small untracked allocations will not be reported. */
	};
}
