/*
 * Three window display modes; Windowed is zero, the default value.
 */
namespace CalteRia.Graphics
{
	public enum WindowDisplayMode
	{
		Windowed,
		BorderlessFullscreen,
		ExclusiveFullscreen
	}
}
