/*
 * Identifiers for device buttons, single stick directions and whole sticks, numbered from A at
 * zero because None is explicitly minus one. Members marked Browsable(false) are hidden from
 * property grids that honour that attribute.
 */
using System.ComponentModel;

namespace CalteRia.Input
{
	/// <summary>
	/// Stores a reference to a particular button/key/axis/etc for an input device
	/// </summary>
    public enum SyrirenButton
    {
        [Browsable(false)]
        None = -1,

        A,
        B,
        X,
        Y,
        Start,
        Back,
        LeftShoulder,
        RightShoulder,
        LeftTrigger,
        RightTrigger,
        LeftStickClick,
        RightStickClick,
        BigButton,

        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,

        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,

        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,

        DPad,
        LeftStick,
        RightStick,

        /// <summary>
        /// Count is 28, one past RightStick; Custom and ControllerButtonCount share that value, so
        /// a switch cannot use them as separate case labels.
        /// </summary>
        [Browsable(false)]
        Count,
        [Browsable(false)]
        Custom = Count,
        [Browsable(false)]
        ControllerButtonCount = Count
    }
}
