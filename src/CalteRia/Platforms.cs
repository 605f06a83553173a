/*
 * Platform bit flags starting at bit 1; PC is Windows|Mac|Linux, value 14, and Crossplay leaves
 * out the Steam and Epic bits.
 */
namespace CalteRia
{
	public enum Platforms
	{
		Invalid = 0,
		Windows = 1 << 1,
		Mac = 1 << 2,
		Linux = 1 << 3,
		XboxOne = 1 << 4,
		PS4 = 1 << 5,
		PS5 = 1 << 6,
		NintendoSwitch = 1 << 7,
		Steam = 1 << 8,
		Epic = 1 << 9,
		Xbox_Series_XS = 1 << 10,
		PC = Windows | Mac | Linux,
		Xbox = XboxOne,
		PS = PS4,
		Switch = NintendoSwitch,
		Crossplay = PC | XboxOne | PS4 | PS5 | NintendoSwitch | Xbox_Series_XS
	}
}
