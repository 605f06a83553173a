/*
 * Each direction's integer is set explicitly, so stored values keep meaning if members move.
 */
namespace CalteRia.Data
{
	public enum Direction
	{
		Top = 0,
		Left = 1,
		Right = 2,
		Bottom = 3
	}
}
