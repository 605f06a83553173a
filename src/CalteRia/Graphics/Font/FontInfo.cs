/*
 * Abstract base for fonts: subclasses supply baseline metrics and draw or measure string and
 * StringBuilder text for a font ID, while Load does nothing and ContainsChar returns false unless
 * overridden.
 */
using Microsoft.Xna.Framework;
using System.Text;

namespace CalteRia.Graphics.Font
{
	public abstract class FontInfo
	{
		public abstract int BaseLine { get; }
		public abstract int HeightFromBaseLine { get; }
		public abstract int Spacing { get; }

		public abstract void DrawText(Vector2 pos, int fontID, string text, Color color, Color outline, float scale, float priority);
		public abstract void DrawText(Vector2 pos, int fontID, StringBuilder text, Color color, Color outline, float scale, float priority);

		public abstract Vector2 MeasureString(int fontID, string text, int start, int end);
		public abstract Vector2 MeasureString(int fontID, string text);
		public abstract Vector2 MeasureString(int fontID, StringBuilder text);

		public virtual void Load(string filename){}

		public virtual bool ContainsChar(char c)
		{
			return false;
		}
    }
}
