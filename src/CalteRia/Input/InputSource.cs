/*
 * Where an input comes from; None, value four, follows the four real sources.
 */
namespace CalteRia.Input
{
    public enum InputSource
    {
        GamepadButton,
        GamepadAxis,
        Keyboard,
        MouseButton,

        None,
    }
}
