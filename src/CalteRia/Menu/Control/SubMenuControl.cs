/*
 * SubMenuControl embeds a GameMenu loaded from a path and passes its Init, Reset, Tick, Uninit and
 * Render calls on to that menu, so the nested menu acts as one object inside its parent. The menu
 * is loaded only in the MenuPath setter, so it exists once a non-empty path is set outside
 * serialization, and every method here handles a null menu. Name lookups search the nested menu's
 * objects before the base children. Rendering shifts the shared renderer offset by this control's
 * position and then restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CalteRia.Attributes;
using CalteRia.Context;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Helper;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// MenuObject derived class that allows a phisically inherited menu with
    /// its respective control set and objects.
    /// </summary>
    public class SubMenuControl : MenuObject
    {
        GameMenu _menu;

        string _menuPath = "";

        /// <summary>
        /// Menu file package path.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Menu file path.")]
        [GameMenuPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public string MenuPath
        {
            get { return _menuPath; }
            set
            {
                _menuPath = value;
                // An empty path, or any path set during serialization, loads nothing and keeps the
                // menu already loaded.
                if (!String.IsNullOrEmpty(_menuPath) && !ContextManager.Singleton.Serializing)
                {
                    _menu = ContextManager.Singleton.LoadContent<GameMenu>
                        (_menuPath, false, true);
                }
            }
        }

        /// <summary>
        /// Gets the associated menu system.
        /// </summary>
        public GameMenu Menu
        {
            get { return _menu; }
        }

        Rectangle _selectionZone;

        public override void Init()
        {
            base.Init();
            _menu?.Init();
        }

        public override void Reset()
        {
            base.Reset();
            if (_menu != null)
            {
                _menu.Reset();
                _selectionZone = Rectangle.Empty;
                // Rebuilt on each reset as the union of the nested objects' zones, without adding
                // this control's position.
                foreach (MenuObject obj in _menu.ObjectList)
                {
                    _selectionZone = Rectangle.Union(_selectionZone,
                        obj.GetSelectionZone());
                }
            }
        }

        public override GameObject2d GetChildObject(string name)
        {
            // A nested object takes precedence over a base child with the same name.
            if (_menu != null)
            {
                MenuObject obj = _menu.GetMenuObjectByName(name);
                if (obj != null)
                {
                    return obj;
                }
            }
            return base.GetChildObject(name);
        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle rect = Rectangle.Empty;
            if (_menu != null)
            {
                foreach (MenuObject obj in _menu.ObjectList)
                {
                    Rectangle zone = SyrirenMath.OffsetExt(obj.GetSelectionZone(), Position2D);
                    // Starting from the first zone keeps the origin out of the union, so a single
                    // zone at (100,50,20,10) stays as it is and does not grow to (0,0,120,60);
                    // with no menu or no objects the result is Rectangle.Empty.
                    if (rect.IsEmpty)
                        rect = zone;
                    else
                        rect = Rectangle.Union(rect, zone);
                }
            }
            return rect;
        }

        public override void Uninit()
        {
            base.Uninit();
            _menu?.Uninit();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _menu?.Tick(deltaTime);
        }

        public MenuObject GetMenuObjectByName(string name)
        {
            if (_menu != null)
            {
                // The first match in list order wins, checking each top-level object's name before
                // its children.
                foreach (MenuObject obj in _menu.ObjectList)
                {
                    if (obj.Name == name)
                        return obj;
                    MenuObject newO = (MenuObject)obj.GetChildObject(name);
                    if (newO != null)
                    {
                        return newO;
                    }
                }
            }
            return null;
        }

        public bool TryGetAllMenuObjects(out List<MenuObject> menuObjects)
        {
            // The list is never null; a false result comes with an empty list when no menu is
            // loaded.
            menuObjects = new List<MenuObject>();
            if (_menu != null)
            {
                menuObjects.AddRange(_menu.ObjectList);
                return true;
            }
            return false;
        }

        public override void Render()
        {
            base.Render();
            Renderer ren = Renderer.Singleton;
            // The original offset is restored after drawing so that later objects are not shifted
            // by this control's position.
            Vector2 ori = ren.Offset;
            ren.Offset = ren.Offset + Position2D;
            _menu?.Render();
            ren.Offset = ori;
        }
    }
}
