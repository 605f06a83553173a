/*
 * Adapts an XNA SpriteFont to IFontInfo: Load fetches the font and builds its glyph table, and
 * drawing places one glyph at a time using the font's bearings, cropping and spacing. Bracket
 * codes are not parsed here, so their characters are drawn like any others, and the
 * until-font-swap methods run to the end of the range. Measuring is handed to
 * SpriteFont.MeasureString. Before Load, the metrics are 0, drawing does nothing and ContainsChar
 * is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Controller;

namespace CalteRia.Graphics.Font
{
    /// <summary>A font made by the content pipeline (an XNA SpriteFont), drawn glyph by glyph.</summary>
    public class SpriteFontInfo : IFontInfo
    {
        private SpriteFont _font;
        private Dictionary<char, SpriteFont.Glyph> _glyphs;

        /// <summary>
        /// Both the baseline and the height from it are the font's full line spacing.
        /// </summary>
        public int BaseLine => _font == null ? 0 : _font.LineSpacing;
        public int HeightFromBaseLine => BaseLine;
        public int Spacing => _font == null ? 0 : (int)_font.Spacing;

        public void Load(string filename)
        {
            _font = ContextManager.Singleton.LoadContent<SpriteFont>(filename, true, false);
            _glyphs = _font.GetGlyphs();
        }

        public void DrawText(Vector2 pos, int fontIndex, BaseController controller, string text, Color color, Color outline, Color gradient, float scale, float priority,
                             int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            int position = 0;
            // Draws the whole text from index 0; the advanced position is dropped.
            DrawTextUntilFontSwap(ref pos, fontIndex, controller, text, ref position, text?.Length ?? 0, color, outline, gradient, scale, priority, maxLinesToRender, firstLineToRender);
        }

        public void DrawTextUntilFontSwap(ref Vector2 pos, int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd,
                                          Color color, Color outline, Color gradient, float scale, float priority,
                                          int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            if (_font == null || text == null)
                return;
            Vector2 start = pos;
            int line = 0;
            for (; textPosition < Math.Min(textEnd, text.Length); textPosition++)
            {
                char c = text[textPosition];
                if (c == '\n')
                {
                    // Lines before firstLineToRender do not move Y, so the first drawn line starts
                    // at the given position.
                    if (line >= firstLineToRender)
                        pos = new Vector2(start.X, pos.Y + _font.LineSpacing * scale);
                    line++;
                    continue;
                }
                // A missing character falls back to the font's default character; when there is
                // none, it is skipped with no advance.
                if (!_glyphs.TryGetValue(c, out SpriteFont.Glyph glyph) && (_font.DefaultCharacter == null || !_glyphs.TryGetValue(_font.DefaultCharacter.Value, out glyph)))
                    continue;
                if (line >= firstLineToRender && line < firstLineToRender + maxLinesToRender)
                {
                    Vector2 at = pos + new Vector2(glyph.LeftSideBearing + glyph.Cropping.X, glyph.Cropping.Y) * scale;
                    Renderer.Singleton.DrawTexture(_font.Texture, glyph.BoundsInTexture, at, Vector2.Zero, 0f, scale, SpriteEffects.None, color, priority);
                }
                // Example: bearings 1 and 2, width 6 and Spacing 1 advance 10 pixels at scale 1.
                pos.X += (glyph.LeftSideBearing + glyph.Width + glyph.RightSideBearing + _font.Spacing) * scale;
            }
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end, bool heightFromBaseline)
        {
            if (_font == null || text == null)
                return Vector2.Zero;
            // The end is clamped to the text length; for "abc" with start 1 and end 10 the
            // measured text is "bc". Scale and heightFromBaseline are not applied.
            return _font.MeasureString(text.Substring(start, Math.Max(0, Math.Min(end, text.Length) - start)));
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, bool heightFromBaseline)
        {
            return MeasureString(fontIndex, controller, text, 0, text?.Length ?? 0, heightFromBaseline);
        }

        public Vector2 MeasureStringUntilFontSwap(int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd, bool heightFromBaseline)
        {
            Vector2 size = MeasureString(fontIndex, controller, text, textPosition, textEnd, heightFromBaseline);
            // Without font codes to stop at, the whole range counts as done.
            textPosition = textEnd;
            return size;
        }

        public bool ContainsChar(char c)
        {
            return _glyphs != null && _glyphs.ContainsKey(c);
        }
    }
}
