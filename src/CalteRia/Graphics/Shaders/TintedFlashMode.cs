using System.ComponentModel;

namespace CalteRia.Graphics.Shaders
{
	public enum TintedFlashMode
	{
		// Standard: Applies to the object without any alpha
		Flash,

		// Standard: Forces anything being drawn to have a constant
		// alpha value.
		Trail,

		// Standard: Performs alpha-blending on an object.
		AlphaBlend,

		/// <summary>
		/// Count is 3 and hidden from editors, so only the real modes can be picked.
		/// </summary>
		[Browsable(false)]
		Count
	}
}
