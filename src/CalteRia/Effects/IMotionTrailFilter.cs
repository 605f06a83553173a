/*
 * Motion trail filter supplying a shader and its data, a color per trail item index out of count,
 * and a per-item shader update with the renderer.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Effects
{
	public interface IMotionTrailFilter
	{
		IShader Shader { get; }
		IShaderData ShaderData { get; }
		Color GetColor(MotionTrail trail, int index, int count);
		void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count);
	}
}
