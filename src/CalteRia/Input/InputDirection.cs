/*
 * Four input directions, with Count equal to four after them.
 */
namespace CalteRia.Input
{
    public enum InputDirection
    {
        Up,
        Down,
        Left,
        Right,

        Count,
    }
}
