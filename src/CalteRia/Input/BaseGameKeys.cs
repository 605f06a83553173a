/*
 * Menu and move directions; Count and Custom both equal eight and mark where extensions start.
 */
namespace CalteRia.Input
{
    public enum BaseGameKeys
    {
        MenuUp,
        MenuLeft,
        MenuDown,
        MenuRight,

        MoveUp,
        MoveLeft,
        MoveDown,
        MoveRight,

        Count,

        Custom = Count,
    }
}
