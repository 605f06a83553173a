/*
 * Three sound loop settings; NoLoop is zero, the default value.
 */
namespace CalteRia.Audio
{
	public enum SoundLoopType
	{
		NoLoop,
		Loop,
		LoopNoInterrupt
	}
}
