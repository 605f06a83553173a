/*
 * Base type for one menu entry: it holds visibility, enabled state and a callback, and gives
 * subclasses empty hooks for input, ticking, rendering and mouse hover. Select runs the callback.
 * IsMouseOver tests the mouse against the rectangle from GetSelectionZone, which is empty here, so
 * the base item never reports hover unless a subclass overrides it.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Input;

namespace CalteRia.Menu.Control
{
    public class SelectionItem
    {
        public delegate void SelectionCallback(SelectionItem selection);

        public virtual bool Disabled { get; set; } = false;

        public virtual bool Hidden { get; set; } = false;

        public Vector2 Position2D {get; set;}

        public SelectionCallback SelectCallback {get; set;}

        public object Tag {get; set;}

        public bool ShowArrows {get; set;}

        public bool Changed {get; protected set;}

        public virtual bool CanAccept{ get; set; } = true;

        public virtual void Select()
        {
            // Does nothing when no callback is set; Disabled is not checked here.
            if(SelectCallback != null)
            {
                SelectCallback(this);
            }
        }

        public virtual void PressedLeft()
        {

        }

        public virtual void PressedRight()
        {

        }

        public virtual void MenuActionX()
        {

        }

        public virtual void MenuActionY()
        {

        }

        public virtual void Tick(bool selected, bool hovered, float deltaTime)
        {
            // Changed is cleared on each tick; only subclasses can set it, because its setter is
            // protected.
            Changed = false;
        }

        public virtual void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual Rectangle GetSelectionZone(Vector2 pos, Renderer.Alignment alignment)
        {
            return Rectangle.Empty;
        }

        public virtual void HandleMouseHover(Vector2 mousePos, bool mouseClick, Vector2 pos, Renderer.Alignment alignment)
        {

        }

        public Renderer.Alignment Alignement
        {
            get;
            set;
        }

        public bool IsMouseOver(Vector2 pos, Renderer.Alignment alignment)
        {
            // Hover counts only for a visible, enabled item, while a mouse is present and the
            // engine settings allow the mouse in menus.
            if(!Hidden && !Disabled && !Renderer.Singleton.HasNoMouse && Data.EngineSettings.Singleton.MenuAllowMouse)
            {
                var m = InputManagerBase.Singleton.GetMousePosition();
                // Mouse coordinates are truncated to int before the containment test.
                if(GetSelectionZone(pos, alignment).Contains((int)m.X, (int)m.Y))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
