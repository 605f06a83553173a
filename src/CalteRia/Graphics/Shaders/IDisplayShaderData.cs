/*
 * Shader data carrying the game and display resolutions plus the game scale.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders
{
	public interface IDisplayShaderData : IShaderData
	{
		Vector2 GameResolution { get; set; }
		Vector2 DisplayResolution { get; set; }
		float GameScale { get; set; }
	}
}
