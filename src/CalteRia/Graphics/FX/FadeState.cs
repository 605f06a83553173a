/*
 * Four fade states: settled faded in or out, or fading either way; FadedIn is zero.
 */
namespace CalteRia.Graphics.FX
{
	public enum FadeState
	{
		FadedIn,
		FadedOut,
		FadingIn,
		FadingOut
	}
}
