/*
 * Builds a cheat menu with one CheatSelectionItem for each value of the Cheats enum below
 * Cheats.Count, then each value of Cheat and of CheatID, in that order. Each item's options are
 * the names of the enum type mapped in CHEAT_VALUES, or CheatSelectionItem.OFF_ON. While Enabled
 * is set, Tick toggles the menu with F1, ticks every item, and routes the arrow keys and Enter to
 * the selected item. Render draws a scrolling window of items around the selection. GetValue and
 * IsActive read an item's value and report 0 while Enabled is false. The constructor publishes the
 * instance as Singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Input;
using CalteRia.Menu.Control;

namespace CalteRia.Menu
{
    /// <summary>The cheats the engine reads whose ids follow the Cheats list.</summary>
    public enum EngineCheat
    {
        MPPing = Cheats.ShowNetworkPings
    }

    /// <summary>
    /// The cheat menu: one entry per cheat, opened with F1 when cheats are enabled (the start's
    /// --cheats option). Each entry holds the cheat's value; the debug menus (level select,
    /// save-game editor) only answer while cheats are enabled.
    /// </summary>
    public class CheatManager
    {
        public enum Cheat
        {
            /// <summary>
            /// Cheat ids start at Cheats.Custom. CheatID starts right after NoMusic, so the ids of
            /// these two enums follow each other without a gap.
            /// </summary>
            Boloss = Cheats.Custom,
            HitFreeze,
            NoMusic
        }

        public enum CheatID
        {
            CheatNoHUD = Cheat.NoMusic + 1,
            CheatLoadIn,
            CheatTimeLimit
        }

        /// <summary>
        /// Keys are cheat ids and values are enum types whose member names become the item's
        /// options. Cheats not listed here get the two OFF_ON options.
        /// </summary>
        private static readonly Dictionary<int, Type> CHEAT_VALUES = new Dictionary<int, Type>
        {
            { (int)Cheats.Camera, typeof(CameraCheatValues) },
            { (int)Cheats.HideUI, typeof(HideUICheatValues) },
            { (int)Cheats.GameSpeed, typeof(GameSpeedCheatValues) },
            { (int)Cheats.FreezeMultiplier, typeof(FreezeMultiplierCheatValues) },
        };

        public static CheatManager Singleton { get; set; }

        /// <summary>Whether cheats may be used at all; off unless the start asks for them.</summary>
        public static bool Enabled { get; set; }

        private readonly List<CheatSelectionItem> _items = new List<CheatSelectionItem>();
        private int _selected;

        public CheatManager()
        {
            Singleton = this;
            // The order of this concatenation is the menu's top-to-bottom order. It is also the
            // order in which Find searches, so if two ids were ever equal, only the earlier item
            // would be read or set.
            foreach (Enum cheat in Enum.GetValues(typeof(Cheats)).Cast<Enum>().Concat(Enum.GetValues(typeof(Cheat)).Cast<Enum>()).Concat(Enum.GetValues(typeof(CheatID)).Cast<Enum>()))
            {
                int id = Convert.ToInt32(cheat);
                // Cheats.Count and any Cheats value after it never get a menu entry.
                if (cheat is Cheats c && c >= Cheats.Count)
                    continue;
                string[] options = CHEAT_VALUES.TryGetValue(id, out Type values) ? Enum.GetNames(values) : CheatSelectionItem.OFF_ON;
                _items.Add(new CheatSelectionItem(id, cheat.ToString(), cheat.ToString(), options, null, false));
            }
        }

        public bool Visible { get; private set; }

        /// <summary>The font of the cheat menu: the debug font.</summary>
        public int CheatMenuMainFont => Renderer.Singleton.DebugFontID;

        public bool IsCheatDebugEnabled()
        {
            return Enabled;
        }

        public int GetValue(int id)
        {
            CheatSelectionItem item = _items.Find(i => i.Id == id);
            // An unknown id and a known id while cheats are disabled both read as 0. For example,
            // after SetValue on GameSpeed with 2, GetValue reports 0 until Enabled is set, and
            // then it reports 2.
            return Enabled && item != null ? item.Value : 0;
        }

        public int GetValue(Enum cheat) => GetValue(Convert.ToInt32(cheat));
        public bool IsActive(int id) => GetValue(id) != 0;
        public bool IsActive(Enum cheat) => IsActive(Convert.ToInt32(cheat));

        /// <summary>
        /// The value is stored whether or not cheats are enabled. An id with no item is ignored
        /// without error.
        /// </summary>
        public void SetValue(Enum cheat, int value)
        {
            CheatSelectionItem item = _items.Find(i => i.Id == Convert.ToInt32(cheat));
            if (item != null)
                item.Value = value;
        }

        public void Tick(float deltaTime)
        {
            if (!Enabled)
                return;
            InputManagerBase input = InputManagerBase.Singleton;
            if (input.IsKeyJustPressed(Keys.F1))
                Visible = !Visible;
            // Every item is ticked on each frame, even while the menu is hidden. Only the selected
            // item, and only while the menu is visible, is ticked as selected.
            for (int i = 0; i < _items.Count; i++)
                _items[i].Tick(Visible && i == _selected, false, deltaTime);
            if (!Visible)
                return;
            if (input.IsKeyJustPressed(Keys.Down))
                _selected = (_selected + 1) % _items.Count;
            if (input.IsKeyJustPressed(Keys.Up))
                _selected = (_selected + _items.Count - 1) % _items.Count;
            if (input.IsKeyJustPressed(Keys.Left))
                _items[_selected].PressedLeft();
            if (input.IsKeyJustPressed(Keys.Right))
                _items[_selected].PressedRight();
            if (input.IsKeyJustPressed(Keys.Enter))
                _items[_selected].Select();
        }

        public void Render()
        {
            if (!Visible)
                return;
            Renderer renderer = Renderer.Singleton;
            Vector2 resolution = EngineSettings.Singleton.GameResolution;
            // Dims the whole game resolution with black at alpha 192 of 255 before the text is
            // drawn.
            renderer.DrawBox(new Rectangle(0, 0, (int)resolution.X, (int)resolution.Y), new Color(0, 0, 0, 192), 0f);
            // One row is the height of "A" in the debug font plus 2 pixels of spacing.
            float lineHeight = renderer.MeasureString(CheatMenuMainFont, "A").Y + 2;
            // Leaves 16 pixels of vertical margin and always shows at least one row. For example,
            // a height of 720 with 18-pixel rows gives (720 - 16) / 18 = 39 rows.
            int visibleLines = Math.Max(1, (int)((resolution.Y - 16) / lineHeight));
            // Centres the selection and clamps so the window never starts before item 0 or runs
            // past the end. With 100 items and 39 rows, selection 50 gives first row 31, selection
            // 95 gives 61, and selection 5 gives 0.
            int first = Math.Max(0, Math.Min(_selected - visibleLines / 2, _items.Count - visibleLines));
            for (int i = first; i < Math.Min(_items.Count, first + visibleLines); i++)
                _items[i].Render(new Vector2(16, 8 + (i - first) * lineHeight), i == _selected, Renderer.Alignment.Left, 0f);
        }
    }
}
