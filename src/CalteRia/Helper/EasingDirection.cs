/*
 * Direction an easing curve applies; values are fixed explicitly from 0 to 2.
 */
namespace CalteRia.Helper
{
	public enum EasingDirection
	{
		In = 0,
		Out = 1,
		InOut = 2
	}
}
