/*
 * Base game key actions; Custom equals Count (8), so extended keys number from 8.
 */
using Syriren.System.Input;

namespace CalteRia.System.Input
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
        Custom = Count
    }
}
