/*
 * Direction modifiers for Steam Input buttons; None is zero, the default.
 */
namespace CalteRia
{
	public enum SteamInputButtonModifier
	{
		None,
		Left,
		Right,
		Up,
		Down
	}
}
