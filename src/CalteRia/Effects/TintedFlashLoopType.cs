/*
 * Loop settings for a tinted flash; PlayOnce is zero and the Start default.
 */
namespace CalteRia.Effects
{
	public enum TintedFlashLoopType
	{
		PlayOnce,
		HoldOnLastFrame,
		Loop
	}
}
