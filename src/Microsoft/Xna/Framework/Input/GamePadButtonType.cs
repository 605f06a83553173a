/*
 * Gamepad button layouts; Unknown is -1, so XBOX is zero and COUNT is 10.
 */
namespace Microsoft.Xna.Framework.Input
{
    public enum GamePadButtonType
    {
		Unknown = -1,
		XBOX,
		PS3,
		PS4,
        PS5,
		XBOXONE,
		SWITCH,
		SWITCH_LJOYCON,
		SWITCH_RJOYCON,
		SWITCH_PRO,
		KEYBOARD,
		COUNT
    }
}
