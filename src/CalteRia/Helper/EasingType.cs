/*
 * Easing curve kinds with fixed values 0 through 9; Step is zero.
 */
namespace CalteRia.Helper
{
	public enum EasingType
	{
		Step = 0,
		Linear = 1,
		Sine = 2,
		Quadratic = 3,
		Cubic = 4,
		Quartic = 5,
		Quintic = 6,
		Elastic = 7,
		Back = 8,
		Bounce = 9
	}
}
