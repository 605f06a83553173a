/*
 * Shader data carrying text color, outline color and texture size.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders
{
	public interface IFontShaderData : IShaderData
	{
		Color TextColor { get; set; }
		Color TextOutline { get; set; }
		Vector2 TextureSize { get; set; }
	}
}
