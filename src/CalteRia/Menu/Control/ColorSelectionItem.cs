/*
 * Draws a square colour swatch as a selectable item. A visible colour is drawn as a filled box,
 * and a fully transparent one as a red outline crossed by a diagonal. An outline whose colour
 * shows selection is drawn around it, and the square sits at the given position plus the item's
 * Position2D.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Input;

namespace CalteRia.Menu.Control
{

    #region Class ColorSelectionItem

    public class ColorSelectionItem : SelectionItem
    {

        #region Constructor

        /// <summary>
        /// Both sides of the square are set to size; its position is filled in on each Render.
        /// </summary>
        public ColorSelectionItem(int size, Color color, Color selectedColor, Color unselectedColor)
        {
            _color = color;
            _selectedColor = selectedColor;
            _unselectedColor = unselectedColor;
            _rect.Width = size;
            _rect.Height = size;
        }

        #endregion

        #region Methods

        public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
            base.Render(pos, selected, alignment, renderPriority);

            Vector2 renderPos = pos + Position2D;

            _rect.X = (int)renderPos.X;
            _rect.Y = (int)renderPos.Y;

            Renderer engine = Renderer.Singleton;

            if (_color.A > 0)
            {
                engine.DrawBox(_rect, _color, renderPriority);
            }
            else
            {
                engine.DrawRectangle(_rect, Color.Red, renderPriority, true);
                engine.DrawBresenhamLine(new Vector2(_rect.X, _rect.Y), new Vector2(_rect.Right, _rect.Bottom), 1, Color.Red, renderPriority);
            }

            // Inflate grows each side by 2 and the decrements trim one from width and height, so a
            // 16-pixel swatch gets a 19-pixel outline starting 2 pixels up and left.
            Rectangle scaledRect = _rect;
            scaledRect.Inflate(2, 2);
            scaledRect.Width--;
            scaledRect.Height--;
            Color outlineColor = selected ? _selectedColor : _unselectedColor;

            // A transparent outline colour, the default when unselected, draws no outline.
            if (outlineColor.A > 0)
            {
                engine.DrawRectangle(scaledRect, outlineColor, renderPriority, true);
            }
        }

        #endregion

        #region Fields

        private Rectangle _rect;
        private Color _color = Color.White;

        private Color _selectedColor = Color.Red;
        private Color _unselectedColor = Color.Transparent;

        #endregion

    }

    #endregion

}
