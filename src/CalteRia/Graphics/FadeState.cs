/*
 * Four fade states: two settled ends and two transitions still in progress.
 */
using CalteRia.System.Input;

namespace CalteRia.Graphics
{
    public enum FadeState
    {
        FadedIn,
        FadedOut,
        FadingIn,
        FadingOut
    }
}
