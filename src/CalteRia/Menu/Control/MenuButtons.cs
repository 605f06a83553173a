/*
 * Bit flags for menu buttons, bits zero to nine; All, int.MaxValue, sets every non-sign bit and so
 * covers each defined button.
 */
using System;

namespace CalteRia.Menu.Control
{
    [Flags]
    public enum MenuButtons
    {
        Accept = 1 << 0,
        MenuActionX = 1 << 1,
        MenuActionY = 1 << 2,
        Back = 1 << 3,

        RS = 1 << 4,
        Cancel = 1 << 5,
        MenuActionLB = 1 << 6,
        MenuActionRB = 1 << 7,

        MenuPause = 1 << 8,
        MenuStart = 1 << 9,
        All = int.MaxValue,
        None = 0
    }
}
