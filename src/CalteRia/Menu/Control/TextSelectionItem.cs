/*
 * A selection-menu item that shows text from a LocID, or from a fixed string when no LocID is
 * given, in the case copied from its style. Each state picks its own colour, outline colour and
 * drop-shadow offset, with Disabled checked before selected. The text is read again on every
 * access to Text. Render draws an optional black shadow and then the text at the given position
 * plus the item's offset. GetSelectionZone measures the same text and shifts the box to match the
 * alignment.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Localisation;

namespace CalteRia.Menu.Control
{
    /// <summary>An item of a selection menu shown as a text, in the colours of its state.</summary>
    public class TextSelectionItem : SelectionItem
    {
        /// <summary>The font, colours, drop shadows and case of the texts of a menu.</summary>
        public class TextSelectionStyle
        {
            public FontID Font { get; set; } = new FontID();
            public Color SelectedColor { get; set; } = Color.White;
            public Color UnselectedColor { get; set; } = Color.White;
            public Color DisabledColor { get; set; } = Color.Gray;
            public Color SelectedOutlineColor { get; set; } = Color.Transparent;
            public Color UnselectedOutlineColor { get; set; } = Color.Transparent;
            public Color DisabledOutlineColor { get; set; } = Color.Transparent;
            /// <summary>
            /// Drop-shadow offsets default to zero, and a zero offset means Render draws no shadow
            /// for that state.
            /// </summary>
            public Vector2 SelectedDropShadowOffset { get; set; }
            public Vector2 UnselectedDropShadowOffset { get; set; }
            public Vector2 DisabledDropShadowOffset { get; set; }
            /// <summary>
            /// Read only by the constructor. Changing it later does not reach items already built,
            /// and each item's own Case can be changed separately.
            /// </summary>
            public TextCase Case { get; set; }
        }

        /// <summary>
        /// When _locID is set it wins. The string constructor passes a null LocID, so only then is
        /// _text used.
        /// </summary>
        private readonly LocID _locID;
        private readonly string _text;

        public TextSelectionItem(LocID locID, TextSelectionStyle style)
        {
            _locID = locID;
            Style = style;
            Case = style.Case;
        }

        public TextSelectionItem(LocID locID, FontID font, Color selectedColor, Color unselectedColor, Color disabledColor)
            : this(locID, new TextSelectionStyle { Font = font, SelectedColor = selectedColor, UnselectedColor = unselectedColor, DisabledColor = disabledColor })
        {
        }

        /// <summary>
        /// _text is assigned after the chained constructor has run.
        /// </summary>
        public TextSelectionItem(string text, FontID font, Color selectedColor, Color unselectedColor, Color disabledColor)
            : this((LocID)null, new TextSelectionStyle { Font = font, SelectedColor = selectedColor, UnselectedColor = unselectedColor, DisabledColor = disabledColor })
        {
            _text = text;
        }

        public TextSelectionStyle Style { get; }
        public TextCase Case { get; set; }

        /// <summary>The text shown, in the item's case.</summary>
        public string Text
        {
            get
            {
                // A missing text becomes an empty string. Because the localised string is fetched
                // on every read, a change of language shows on the next frame.
                string text = _locID != null ? _locID.GetString() : _text ?? "";
                switch (Case)
                {
                    case TextCase.Lowercase: return GameFont.ToLowerPreserveSpecialCode(text);
                    case TextCase.Uppercase: return GameFont.ToUpperPreserveSpecialCode(text);
                    default: return text;
                }
            }
        }

        public Color GetCurrentColor(bool selected)
        {
            // Disabled overrides selected: a disabled item uses its disabled colour even while
            // highlighted.
            return Disabled ? Style.DisabledColor : selected ? Style.SelectedColor : Style.UnselectedColor;
        }

        private Color GetCurrentOutlineColor(bool selected)
        {
            return Disabled ? Style.DisabledOutlineColor : selected ? Style.SelectedOutlineColor : Style.UnselectedOutlineColor;
        }

        private Vector2 GetCurrentDropShadowOffset(bool selected)
        {
            return Disabled ? Style.DisabledDropShadowOffset : selected ? Style.SelectedDropShadowOffset : Style.UnselectedDropShadowOffset;
        }

        /// <summary>
        /// Every state uses the style's single font.
        /// </summary>
        public FontID GetCurrentFont(bool selected)
        {
            return Style.Font;
        }

        public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
            // The base render runs even for a hidden item; only this item's own text is skipped.
            base.Render(pos, selected, alignment, renderPriority);
            if (Hidden)
                return;
            Renderer renderer = Renderer.Singleton;
            int font = GetCurrentFont(selected).GetFontIndex();
            string text = Text;
            Vector2 shadow = GetCurrentDropShadowOffset(selected);
            // The shadow is drawn in black with a transparent outline, before the main text, so
            // the main text lies over it.
            if (shadow != Vector2.Zero)
                renderer.DrawTextAligned(font, pos + Position2D + shadow, text, Color.Black, Color.Transparent, alignment, 1f, renderPriority);
            renderer.DrawTextAligned(font, pos + Position2D, text, GetCurrentColor(selected), GetCurrentOutlineColor(selected), alignment, 1f, renderPriority);
        }

        public override Rectangle GetSelectionZone(Vector2 pos, Renderer.Alignment alignment)
        {
            // The zone is measured with the unselected font, which is the same single font that
            // Render uses.
            Vector2 size = Renderer.Singleton.MeasureString(GetCurrentFont(false).GetFontIndex(), Text);
            Vector2 at = pos + Position2D;
            // Shifts the box to the left of the anchor for Right alignment and by half its width
            // for Centered. For example, an anchor at x 200 with text 80 wide gives x 160 when
            // centred and x 120 when right-aligned.
            if (alignment == Renderer.Alignment.Right)
                at.X -= size.X;
            else if (alignment == Renderer.Alignment.Centered)
                at.X -= size.X / 2;
            return new Rectangle((int)at.X, (int)at.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Returns the shown text, in the item's case.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
