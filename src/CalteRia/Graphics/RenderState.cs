/*
 * Bundle of render settings: position, depth toggle, clear color, target, optional projection,
 * viewport, scale, effect, shader with its data, and sampler state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Graphics
{
	public struct RenderState
	{
		public Vector2 Pos;
		public bool DepthEnabled;
		public Color ClearColor;
		public RenderTarget2D RenderTarget;
		public Matrix? Projection;
		public Viewport Viewport;
		public float Scale;
		public Effect Effect;
		public IShader Shader;
		public IShaderData ShaderData;
		public SamplerState SamplerState;
	}
}
