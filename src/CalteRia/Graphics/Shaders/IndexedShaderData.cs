using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Shaders
{
    /// <summary>The data of a palette shader: the palette texture and the row of it to use.</summary>
    public class IndexedShaderData : IShaderData
    {
        public Matrix WorldViewProjection { get; set; } = Matrix.Identity;
        public Color DiffuseColor { get; set; } = Color.White;
        public float Timer { get; set; }
        public Texture2D PaletteTexture { get; set; }
        public int PaletteID { get; set; }
    }

    /// <summary>A shader applied when the game picture is drawn to the window.</summary>
    public interface IDisplayShader : IShader
    {
    }
}
