/*
 * Three difficulty levels; Easy is zero, the default value.
 */
namespace CalteRia.Data
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}
}
