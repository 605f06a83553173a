/*
 * Extends a text selection item with a second string, Value, drawn right-aligned on the same row
 * after the base draws the label. It uses the font and color the base picks for the current
 * selection state.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Localisation;
using Microsoft.Xna.Framework;

namespace CalteRia.Menu.Control
{
    public class StringValueSelectionItem : TextSelectionItem
    {
        public string Value { get; set; } = "";

        public Vector2 ValueOffset { get; set; } = Vector2.Zero;

        public StringValueSelectionItem(LocID locID, FontID fontID, Vector2 valueOffset, Color selectedColor, Color unselectedColor, Color disabledColor) : base(locID, fontID, selectedColor, unselectedColor, disabledColor)
        {
            ValueOffset = valueOffset;
        }

        public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
            base.Render(pos, selected, alignment, renderPriority);
            Color color = GetCurrentColor(selected);
            FontID font = GetCurrentFont(selected);
            // The value is anchored at pos + Position2D + ValueOffset and right-aligned, so
            // ValueOffset sets the point the text aligns to.
            Renderer.Singleton.DrawTextAligned(font.GetFontIndex(), pos + Position2D + ValueOffset, Value, color, Color.Black, Renderer.Alignment.Right, renderPriority:renderPriority);
        }
    }
}
