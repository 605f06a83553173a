/*
 * Stop modes for Studio events: allow a fadeout, or stop immediately.
 */
namespace FMOD.Studio
{
	public enum STOP_MODE : int
	{
        ALLOWFADEOUT,
        IMMEDIATE
	}
}
