/*
 * Lays out and draws strings in a bitmap font, where Glyphs maps character codes to texture zones
 * and metrics. Render and MeasureString share a single walk, Process, which parses bracket codes
 * with GetSpecialCodeInfo and either draws or only sums widths. Drawn and measured sizes therefore
 * follow the same advance rules. Init must run before drawing so the textures are loaded. The
 * static helpers parse codes, find the colour a line ends in, and change letter case without
 * touching the codes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Helper;
using CalteRia.Input;
using Microsoft.Xna.Framework.Input;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// A bitmap font: each character is a zone of the font texture (and of its outline texture).
    /// Texts may hold codes in brackets: [action=Name] draws the button of an input action,
    /// [icon=path] a texture, [color=RRGGBBAA] changes the colour and [font=Name] switches to
    /// another font of the FontManager.
    /// </summary>
    [SyrirenSerializable]
    public class GameFont
    {
        /// <summary>
        /// The order must match CODE_NAMES, because the index found there is cast to this enum.
        /// </summary>
        public enum SpecialCodeType
        {
            Action,
            Icon,
            Color,
            Font
        }

        public struct SpecialCodeInfo
        {
            public SpecialCodeType Type;
            /// <summary>The length of the whole code, brackets included.</summary>
            public int Length;
            /// <summary>
            /// The text between '=' and ']', which may be empty.
            /// </summary>
            public string Value;
        }

        /// <summary>When set, [icon] and [action] codes take their room but draw nothing.</summary>
        public static bool DisableIconRendering { get; set; }

        public string TextureFilename { get; set; } = "";
        public string OutlineTextureFilename { get; set; } = "";
        public int CharacterSpacing { get; set; }
        public int SpaceSize { get; set; }
        public int FontSize { get; set; }
        /// <summary>
        /// Keyed by character code; a character with no entry advances like a space and draws
        /// nothing.
        /// </summary>
        public Dictionary<int, FontGlyphInfo> Glyphs { get; set; } = new Dictionary<int, FontGlyphInfo>();

        private Texture2D _texture;
        private Texture2D _outlineTexture;
        /// <summary>
        /// A single list reused by every action code in MeasureCode and RenderCode instead of being
        /// allocated per code.
        /// </summary>
        private readonly List<int> _buttons = new List<int>();

        /// <summary>
        /// A texture whose file name is empty stays null; the outline is then never drawn.
        /// </summary>
        public void Init()
        {
            if (!string.IsNullOrEmpty(TextureFilename))
                _texture = ContextManager.Singleton.LoadContent<Texture2D>(TextureFilename, true, false);
            if (!string.IsNullOrEmpty(OutlineTextureFilename))
                _outlineTexture = ContextManager.Singleton.LoadContent<Texture2D>(OutlineTextureFilename, true, false);
        }

        private static readonly string[] CODE_NAMES = { "action", "icon", "color", "font" };

        /// <summary>The code that starts at index of text, if one does.</summary>
        public static SpecialCodeInfo? GetSpecialCodeInfo(int index, string text)
        {
            // Example: "[color=FF0000FF]" at index 0 gives equal 6 and end 15. The name "color"
            // (case ignored) is index 2, so the result is Color with Length 16 and Value
            // "FF0000FF".
            if (text == null || index < 0 || index >= text.Length || text[index] != '[')
                return null;
            int end = text.IndexOf(']', index);
            int equal = text.IndexOf('=', index);
            // Only the first '=' and the first ']' after the index count; in "[a] b=c]" the '='
            // comes after the ']', so there is no code.
            if (end < 0 || equal < 0 || equal > end)
                return null;
            int type = Array.IndexOf(CODE_NAMES, text.Substring(index + 1, equal - index - 1).ToLowerInvariant());
            if (type < 0)
                return null;
            return new SpecialCodeInfo { Type = (SpecialCodeType)type, Length = end - index + 1, Value = text.Substring(equal + 1, end - equal - 1) };
        }

        /// <summary>The colour the line ends in, from its last [color] code; null when it has none.</summary>
        public static Color? EndLineColor(string line)
        {
            Color? result = null;
            for (int i = 0; line != null && i < line.Length; i++)
            {
                SpecialCodeInfo? info = GetSpecialCodeInfo(i, line);
                if (info == null)
                    continue;
                // A colour that fails to parse is ignored, so the last valid [color] code wins.
                if (info.Value.Type == SpecialCodeType.Color && ColorHelper.TryParseHexColorString(info.Value.Value, out Color color))
                    result = color;
                // Jumping over the code means text inside it is never checked for another code.
                i += info.Value.Length - 1;
            }
            return result;
        }

        public static string ToLowerPreserveSpecialCode(string text)
        {
            // A null text gives an empty string.
            var builder = new StringBuilder(text ?? "");
            TransformToLowerPreserveSpecialCode(builder);
            return builder.ToString();
        }

        public static string ToUpperPreserveSpecialCode(string text)
        {
            var builder = new StringBuilder(text ?? "");
            TransformToUpperPreserveSpecialCode(builder);
            return builder.ToString();
        }

        public static void TransformToLowerPreserveSpecialCode(StringBuilder text)
        {
            TransformPreserveSpecialCode(text, char.ToLowerInvariant);
        }

        public static void TransformToUpperPreserveSpecialCode(StringBuilder text)
        {
            TransformPreserveSpecialCode(text, char.ToUpperInvariant);
        }

        /// <summary>
        /// Characters are read from a snapshot and written into the builder at the same index, so
        /// only characters outside codes change. Example: upper-casing "[font=Big]abc" gives
        /// "[font=Big]ABC" and keeps the font name as written.
        /// </summary>
        private static void TransformPreserveSpecialCode(StringBuilder text, Func<char, char> transform)
        {
            string original = text.ToString();
            for (int i = 0; i < original.Length; i++)
            {
                SpecialCodeInfo? info = GetSpecialCodeInfo(i, original);
                if (info != null)
                    i += info.Value.Length - 1;
                else
                    text[i] = transform(original[i]);
            }
        }

        /// <summary>
        /// FontSize plus the renderer's line break size, or FontSize alone when there is no
        /// renderer.
        /// </summary>
        private int LineHeight => FontSize + (Renderer.Singleton?.LineBreakSize ?? 0);

        /// <summary>
        /// Draws text from textPosition to textEnd at pos. When stopAtFontSwap is set, it stops at a
        /// [font] code, leaving pos and textPosition where the next font goes on.
        /// </summary>
        public void Render(ref Vector2 pos, int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd,
                           Color color, Color outline, Color gradient, float scale, float priority, bool stopAtFontSwap,
                           int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            Process(ref pos, fontIndex, controller, text, ref textPosition, textEnd, color, outline, scale, priority, stopAtFontSwap, maxLinesToRender, firstLineToRender, true);
        }

        /// <summary>The size the text from start to end takes; with heightFromBaseline, lines are measured to the baseline only.</summary>
        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, ref int start, int end, bool stopAtFontSwap, bool heightFromBaseline)
        {
            Vector2 pos = Vector2.Zero;
            return Process(ref pos, fontIndex, controller, text, ref start, end, Color.White, Color.Transparent, 1f, 0f, stopAtFontSwap, int.MaxValue, 0, false);
        }

        /// <summary>
        /// textPosition and pos are advanced through ref. On return textPosition is textEnd, or the
        /// '[' of a [font] code when stopping there. The size is the widest line by the count of
        /// all lines walked, drawn or not.
        /// </summary>
        private Vector2 Process(ref Vector2 pos, int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd,
                                Color color, Color outline, float scale, float priority, bool stopAtFontSwap, int maxLines, int firstLine, bool draw)
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 start = pos;
            float width = 0, lineWidth = 0;
            int line = 0;
            // Clamping keeps a textEnd past the string from indexing out of range.
            textEnd = Math.Min(textEnd, text.Length);
            for (; textPosition < textEnd; textPosition++)
            {
                char c = text[textPosition];
                // Example: firstLine 2 and maxLines 1 draw only the third line, but every line is
                // still measured and advanced.
                bool visible = line >= firstLine && line < firstLine + maxLines;
                if (c == '\n')
                {
                    width = Math.Max(width, lineWidth);
                    lineWidth = 0;
                    // Lines before firstLine reset X without moving down, so the first drawn line
                    // appears at the starting Y. Lines after the window leave pos untouched.
                    if (visible || line < firstLine)
                        pos = new Vector2(start.X, pos.Y + (line >= firstLine ? LineHeight * scale : 0));
                    line++;
                    continue;
                }
                SpecialCodeInfo? code = GetSpecialCodeInfo(textPosition, text);
                if (code != null)
                {
                    SpecialCodeInfo info = code.Value;
                    // The loop breaks before skipping the code, so textPosition stays on its '['
                    // for the caller to resume from.
                    if (info.Type == SpecialCodeType.Font && stopAtFontSwap)
                        break;
                    // Lands on the ']'; the loop's increment then moves past it.
                    textPosition += info.Length - 1;
                    if (info.Type == SpecialCodeType.Color)
                    {
                        if (ColorHelper.TryParseHexColorString(info.Value, out Color newColor))
                            color = newColor;
                        // The new colour holds for the rest of this call, across line breaks too.
                        continue;
                    }
                    // Icons and buttons take their width even when hidden or when
                    // DisableIconRendering is set; their height is not added to the line height.
                    Vector2 size = MeasureCode(info, controller);
                    if (draw && visible && !DisableIconRendering)
                        RenderCode(info, controller, pos, color, priority);
                    pos.X += size.X * scale;
                    lineWidth += size.X * scale;
                    continue;
                }
                float advance;
                if (c == ' ' || !Glyphs.TryGetValue(c, out FontGlyphInfo glyph))
                {
                    // Example: SpaceSize 4 and CharacterSpacing 1 advance 5 pixels at scale 1, or
                    // 10 pixels at scale 2.
                    advance = SpaceSize + CharacterSpacing;
                }
                else
                {
                    advance = glyph.Zone.Width + glyph.Kerning + CharacterSpacing;
                    if (draw && visible)
                    {
                        Vector2 at = pos + new Vector2(0, glyph.OffsetY * scale);
                        // The outline zone is centred on the glyph with integer halves. Example: a
                        // 10x12 glyph with a 12x14 outline shifts the outline 1 pixel left and 1
                        // up at scale 1.
                        if (outline.A > 0 && _outlineTexture != null && glyph.OutlineZone.Width > 0)
                            renderer.DrawTexture(_outlineTexture, glyph.OutlineZone, at - new Vector2((glyph.OutlineZone.Width - glyph.Zone.Width) / 2 * scale, (glyph.OutlineZone.Height - glyph.Zone.Height) / 2 * scale), Vector2.Zero, 0f, scale, SpriteEffects.None, outline, priority);
                        renderer.DrawTexture(_texture, glyph.Zone, at, Vector2.Zero, 0f, scale, SpriteEffects.None, color, priority);
                    }
                }
                pos.X += advance * scale;
                lineWidth += advance * scale;
            }
            width = Math.Max(width, lineWidth);
            // Line count is newlines plus one, so an empty text still has the height of one line.
            return new Vector2(width, (line + 1) * LineHeight * scale);
        }

        private Vector2 MeasureCode(SpecialCodeInfo info, BaseController controller)
        {
            // An icon measures its texture size, or zero when loading returns null; an action
            // measures zero without a controller or when no buttons are found.
            if (info.Type == SpecialCodeType.Icon)
            {
                Texture2D icon = ContextManager.Singleton.LoadContent<Texture2D>(info.Value, true, false);
                return icon == null ? Vector2.Zero : new Vector2(icon.Width, icon.Height);
            }
            if (info.Type == SpecialCodeType.Action && controller != null
                && BaseController.GetDefaultButtonsForAction(controller, new InputActionID(info.Value), out GamePadButtonType buttonType, _buttons))
            {
                return Renderer.Singleton.ButtonRender.MeasureButtonCombo(buttonType, _buttons, 0);
            }
            return Vector2.Zero;
        }

        private void RenderCode(SpecialCodeInfo info, BaseController controller, Vector2 pos, Color color, float priority)
        {
            if (info.Type == SpecialCodeType.Icon)
            {
                Texture2D icon = ContextManager.Singleton.LoadContent<Texture2D>(info.Value, true, false);
                // The icon's bottom is aligned to FontSize: with FontSize 16 a 12-pixel-high icon
                // sits 4 pixels down. It is untinted, taking only the text's alpha.
                Renderer.Singleton.DrawTexture(icon, Vector2.Zero, Vector2.Zero, pos + new Vector2(0, FontSize - (icon?.Height ?? 0)), Vector2.Zero, Color.White.WithAlphaByte(color.A), priority);
            }
            else if (info.Type == SpecialCodeType.Action && controller != null
                && BaseController.GetDefaultButtonsForAction(controller, new InputActionID(info.Value), out GamePadButtonType buttonType, _buttons))
            {
                Renderer.Singleton.ButtonRender.RenderButtonCombo(buttonType, _buttons, 0, pos, Renderer.Alignment.Left, Color.White.WithAlphaByte(color.A), priority);
            }
        }
    }
}
