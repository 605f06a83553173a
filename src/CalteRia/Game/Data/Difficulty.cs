/*
 * Three difficulty levels; Easy is fixed at 0, so default(Difficulty) is Easy.
 */
using CalteRia.System.Input;

namespace CalteRia.Game.Data
{
	public enum Difficulty
	{
		Easy = 0,
		Normal,
		Hard
	}
}
