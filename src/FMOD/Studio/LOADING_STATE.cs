/*
 * Loading states for Studio objects; UNLOADING is zero, LOADED three and ERROR four.
 */
namespace FMOD.Studio
{
	public enum LOADING_STATE : int
	{
		UNLOADING,
		UNLOADED,
		LOADING,
		LOADED,
		ERROR
	}
}
