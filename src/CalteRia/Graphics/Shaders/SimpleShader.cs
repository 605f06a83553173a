using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Shaders
{
    /// <summary>
    /// The shader of scenes that name none: the sprite batch's own drawing (no effect of its own),
    /// so its data only carries the values the callers set.
    /// </summary>
    public class SimpleShader : IShader
    {
        public Effect Effect => null;

        public void Load()
        {
        }

        public IShaderData CreateData()
        {
            return new ShaderData();
        }

        public void ApplyData(Renderer renderer, IShaderData data)
        {
        }

        public class ShaderData : IShaderData
        {
            public Matrix WorldViewProjection { get; set; } = Matrix.Identity;
            public Color DiffuseColor { get; set; } = Color.White;
            public float Timer { get; set; }
        }
    }
}
