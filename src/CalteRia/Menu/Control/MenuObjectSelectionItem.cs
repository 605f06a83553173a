/*
 * Adapts a MenuObject to the selection-item interface by forwarding the selection zone and
 * left/right presses to it, falling back to SelectionItem behavior when no object is wrapped.
 */
using CalteRia.Attributes;
using CalteRia.Graphics;

using Microsoft.Xna.Framework;

namespace CalteRia.Menu.Control
{
    public class MenuObjectSelectionItem : SelectionItem
    {
        private MenuObject _menuObj;

        public MenuObjectSelectionItem(MenuObject obj)
        {
            _menuObj = obj;
        }

        public MenuObject MenuItem => _menuObj;

        /// <summary>
        /// pos and alignment are ignored whenever an object is wrapped; the object supplies its own
        /// zone.
        /// </summary>
        public override Rectangle GetSelectionZone(Vector2 pos, Renderer.Alignment alignment)
        {
            if (_menuObj != null)
            {
                return _menuObj.GetSelectionZone();
            }

            return base.GetSelectionZone(pos, alignment);
        }

        /// <summary>
        /// The base handler runs before the wrapped object's, and PressedRight keeps the same
        /// order.
        /// </summary>
        public override void PressedLeft()
        {
            base.PressedLeft();
            if (_menuObj != null)
            {
                _menuObj.PressedLeft();
            }
        }

        public override void PressedRight()
        {
            base.PressedRight();
            if (_menuObj != null)
            {
                _menuObj.PressedRight();
            }
        }
    }
}
