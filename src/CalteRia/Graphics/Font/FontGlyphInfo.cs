using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// Source rectangles and texture IDs for one glyph's main, outline and gradient images.
    /// </summary>
    public class FontGlyphInfo
    {
        public FontGlyphInfo()
        {

        }
        /// <summary>
        /// The shaderZone argument becomes GradientZone. Kerning is not set here.
        /// </summary>
        public FontGlyphInfo(Rectangle zone, Rectangle outlineZone, Rectangle shaderZone, int offsetY)
        {
            Zone = zone;
            OutlineZone = outlineZone;
            GradientZone = shaderZone;
            OffsetY = offsetY;
        }

        public Rectangle Zone
        {
            get;
            set;
        }
        public Rectangle OutlineZone
        {
            get;
            set;
        }

        public Rectangle GradientZone
        {
            get;
            set;
        }

        /// <summary>
        /// The Y to rendering the glyph at.
        /// </summary>
        public int OffsetY
        {
            get;
            set;
        }

        /// <summary>
        /// The amount has to be added to the initial character's height
        /// to fit nicely in the XML glyph file.
        /// </summary>
        public int Kerning
        {
            get;
            set;
        }

        /// <summary>
        /// OutlineTextureID starts at -1, while MainTextureID and GradientTextureID start at 0.
        /// </summary>
        public int OutlineTextureID { get; set; } = -1;
        public int MainTextureID
        {
            get;
            set;
        }

        public int GradientTextureID
        {
            get;
            set;
        }
    }
}
