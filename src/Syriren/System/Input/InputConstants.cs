/*
 * Shared input enums: action and axis kinds, directions, input sources, menu actions, gamepad
 * buttons, input device slots, mouse buttons, recording modes, rumble strength and Steam Input
 * controller kinds. Several end in a Count member equal to the number of real values, and
 * SyrirenInputType sets fixed numeric ranges for each kind of device.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using CalteRia.System.Networking;

namespace Syriren.System.Input
{
    public enum ActionType { Digital, Analog };

    public enum AxisDirection { Positive, Negative };

    /// <summary>
    /// Count is 4, the number of real directions.
    /// </summary>
    public enum InputDirection
    {
        Up,
        Down,
        Left,
        Right,
        Count
    }

    /// <summary>
    /// None is last (4), so default(InputSource) is GamepadButton, not None.
    /// </summary>
    public enum InputSource
    {
        GamepadButton,
        GamepadAxis,
        Keyboard,
        MouseButton,
        None
    }

    public enum MenuAction
    {
        Accept,
        Cancel,
        Pause,
        Start,
        Back,
        X,
        Y,
        Move,
        PageLeft,
        PageRight,
        Count
    }

    /// <summary>
    /// Values 0-12 are physical buttons, 13-24 split the sticks and D-pad into single directions,
    /// and 25-27 name the whole D-pad and sticks; Count is 28, and Custom values start there.
    /// </summary>
    public enum SyrirenButton
	{
		A = 0,
		B = 1,
		X = 2,
		Y = 3,
		Start = 4,
		Back = 5,
		LeftShoulder = 6,
		RightShoulder = 7,
		LeftTrigger = 8,
		RightTrigger = 9,
		LeftStickClick = 10,
		RightStickClick = 11,
		BigButton = 12,

		LeftStickUp = 13,
		LeftStickDown = 14,
		LeftStickLeft = 15,
		LeftStickRight = 16,

		RightStickUp = 17,
		RightStickDown = 18,
		RightStickLeft = 19,
		RightStickRight = 20,

		DPadUp = 21,
		DPadDown = 22,
		DPadLeft = 23,
		DPadRight = 24,
		DPad = 25,
		LeftStick = 26,
		RightStick = 27,
		/// <summary>
		/// Browsable(false) keeps Count and Custom out of property grids, so they are never offered
		/// as button choices.
		/// </summary>
		[Browsable(false)]
		Count,
		[Browsable(false)]
		Custom = Count
	}

    public enum SyrirenInputType
    {
        /// <summary>
        /// Controllers take 0-5; Keyboard, Touch, Network and Debug take 6-9; Max and All are 10,
        /// None is 11, Custom 12 and CustomPlatformControllers 13.
        /// </summary>
        ControllerMin = 0,
        Controller1 = ControllerMin + 0,
        Controller2 = ControllerMin + 1,
        Controller3 = ControllerMin + 2,
        Controller4 = ControllerMin + 3,
        Controller5 = ControllerMin + 4,
        Controller6 = ControllerMin + 5,
        ControllerMax = Controller6,
        //0-5

        Keyboard = ControllerMax + 1,
        Touch = ControllerMax + 2,
        Network = ControllerMax + 3,
        Debug = ControllerMax + 4,

        //6-9

        Max = 10,
        /// <summary>
        /// All shares the value 10 with Max, so the two compare equal.
        /// </summary>
        All = Max,
        None = Max + 1,

        //11

        Custom = None + 1,

        //12

        CustomPlatformControllers = Custom + 1
        
        //13
    }

    public enum SyrirenMouseButton
    {
        Left,
        Middle,
        Right,
        X1,
        X2,
        /// <summary>
        /// Count (5) is hidden from property grids, the same as in SyrirenButton.
        /// </summary>
        [Browsable(false)]
        Count
    }

    public enum RecordType
    {
        None,
        ValuesOnly,
        TriggersOnly,
        All,
    }

    /// <summary>
    /// None is last (3), so default(RumbleLevel) is Light, not None.
    /// </summary>
    public enum RumbleLevel
    {
        Light,
        Mid,
        Big,
        None
    }

    /// <summary>
    /// Values are single bits (1, 2, 4, 8), so they can be combined with bitwise OR.
    /// </summary>
    public enum SteamInputControllerFlag
    {
        PS = 1 << 0,
        Xbox = 1 << 1,
        DInput = 1 << 2,
        Switch = 1 << 3
    }

    /// <summary>
    /// Holds only SteamController, pinned to 13 so it lines up with CustomPlatformControllers in
    /// SyrirenInputType.
    /// </summary>
    public enum SteamInputType
    {
        SteamController = 13
    }
}
