/*
 * A debug overlay, available only with debug cheats, that lists the stats of the local host's save
 * and lets left and right change each value. F6 in Tick toggles the editor; on opening it takes
 * the host's save into CurrentSave, and BuildTree fills the selection control with one
 * SaveGameItemStat per stat. Cancel toggles a save prompt. Accepting that prompt calls Save and
 * sets _wantsToExit, and the next Tick hides the editor; the Visible setter then skips the reload
 * request because the prompt flag is still set. Closing any other way sets RequestLoad on the save
 * instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Player;
using CalteRia.Input;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.Stats;
using CalteRia.Utilities;

namespace CalteRia.Menu
{
    public class DebugSaveGameEditor : GameMenu
    {
        protected bool _visible;
        /// <summary>
        /// True while the save prompt is shown. It routes Accept and Cancel to prompt handling,
        /// hides the item list in Render, and tells the Visible setter not to request a reload.
        /// </summary>
        private bool _isAskingToSave;
        /// <summary>
        /// Set by Accept on the prompt and consumed at the start of the next Tick, which does the
        /// hiding there.
        /// </summary>
        private bool _wantsToExit;

        private static DebugSaveGameEditor singleton;

        /// <summary>
        /// Drawn under the heading. BuildTree sets it to the save's filename, or to a fixed
        /// placeholder when there is no save.
        /// </summary>
        protected string _saveFilename = "";

        /// <summary>
        /// Must run before any SaveGameItem renders, because item rendering reads MainFont through
        /// Singleton. The type parameter lets a subclass with its own BuildTree or Save fill the
        /// singleton slot.
        /// </summary>
        public static void Create<T>() where T : DebugSaveGameEditor, new()
        {
            singleton = new T();
        }

        public static DebugSaveGameEditor Singleton
        {
            get
            {
                return singleton;
            }
        }

        public int HeadingFont { get; set; }
        public int MainFont { get; set; }

        protected SelectionMenuControl _selection = new SelectionMenuControl();

        public bool Visible
        {
            get { return _visible; }
            // Acts only on a real change. Showing resets the cursor and takes the local host's
            // controller, or the default controller when there is no host. Hiding while not at the
            // prompt, with a save present, sets RequestLoad; the F6 path relies on this running
            // before Tick clears CurrentSave. Any change also clears the prompt flag.
            protected set
            {
                var old = _visible;
                _visible = value;

                if (_visible != old)
                {
                    if (_visible)
                    {
                        _selection.ResetSelection();
                        PlayerInfo player = PlayerManager.Singleton.GetLocalHost();
                        Controller = player == null ? MenuController.DefaultController : player.Controller;
                    }
                    else if (!_isAskingToSave && CurrentSave != null)
                    {
                        CurrentSave.RequestLoad = true;
                    }

                    _isAskingToSave = false;
                }
            }
        }

        public PlayerSave CurrentSave { get; private set; }

        public override void Init()
        {
            HeadingFont = Renderer.Singleton.DebugFontID;
            MainFont = Renderer.Singleton.DebugFontID;

            Focus = _selection;

            _selection.Position2D = new Vector2(18, 50);
            _selection.Offset = new Vector2(0, 18);
            // This is a ceiling division of the remaining height by the row spacing. For example,
            // a height of 270 gives (270 - 50 + 18 - 1) / 18 = 13 rows, where 220 / 18 alone would
            // round down to 12.
            _selection.MaxShownItems = ((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y;
            this.Add(_selection, -1);

            base.Init();
        }

        public override void Tick(float deltaTime)
        {
            // Handled first so the editor hides on the tick after the prompt was accepted.
            // _isAskingToSave is still true here, so the setter skips the reload request.
            if (_wantsToExit)
            {
                _wantsToExit = false;

                if (Visible)
                {
                    Visible = false;
                }
            }

            if (Visible)
            {
                // When hotswapping is off and the active controller is not the keyboard, the
                // keyboard menu actions are ticked and polled by hand, so the keyboard can still
                // drive the editor.
                if (!EngineSettings.Singleton.AllowHotswappingInputsOnPC && Controller != null && Controller.GetControllerType() != SyrirenInputType.Keyboard)
                {
                    Controller.MenuUp.Tick(SyrirenInputType.Keyboard, 0, deltaTime);
                    Controller.MenuDown.Tick(SyrirenInputType.Keyboard, 0, deltaTime);
                    Controller.MenuLeft.Tick(SyrirenInputType.Keyboard, 0, deltaTime);
                    Controller.MenuRight.Tick(SyrirenInputType.Keyboard, 0, deltaTime);

                    if (Controller.MenuUp.IsJustTriggered(SyrirenInputType.Keyboard)) { PressedUp(); }
                    if (Controller.MenuDown.IsJustTriggered(SyrirenInputType.Keyboard)) { PressedDown(); }
                    if (Controller.MenuLeft.IsJustTriggered(SyrirenInputType.Keyboard)) { PressedLeft(); }
                    if (Controller.MenuRight.IsJustTriggered(SyrirenInputType.Keyboard)) { PressedRight(); }

                    if (Controller.MenuAccept.IsJustTriggered(SyrirenInputType.Keyboard)) { Accept(); }
                    if (Controller.MenuBack.IsJustTriggered(SyrirenInputType.Keyboard)) { Cancel(); }
                }

                // Reset save
                if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.Delete))
                {
                    CurrentSave.Reset();
                }

                base.Tick(deltaTime);
            }

            // Checked after the visible branch, so on the tick that opens the editor its input and
            // base tick do not run yet. Each toggle clears CurrentSave after the setter has used
            // it, and opening takes the host's save again and rebuilds the list from it.
            if (CheatManager.Singleton.IsCheatDebugEnabled() && InputManagerBase.Singleton.IsKeyJustPressed(Keys.F6))
            {
                Visible = !Visible;
                CurrentSave = null;

                if (Visible)
                {
                    PlayerInfo host = PlayerManager.Singleton.LocalHostPlayer;
                    Assert.Throw(host != null, "No host player for GameDebugSaveGameEditor.");

                    // With no host, CurrentSave stays null and the list is not rebuilt.
                    if (host != null)
                    {
                        CurrentSave = host.Save;
                        BuildTree();
                        _selection.Refresh();
                    }
                }
            }
        }

        public override void Render()
        {
            if (Visible)
            {
                // Dims the whole screen before anything else is drawn.
                Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y), new Color(0, 0, 0, 192), 0f);

                if (_isAskingToSave)
                {
                    // Each string is drawn twice, first in black two pixels lower and then in
                    // colour, which gives a drop shadow.
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((int)EngineSettings.Singleton.GameResolution.X / 2, 102), "Save changes and exit?", Color.Black, Color.Transparent, Renderer.Alignment.Centered, Int32.MaxValue);
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((int)EngineSettings.Singleton.GameResolution.X / 2, 100), "Save changes and exit?", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Centered, Int32.MaxValue);

                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((int)EngineSettings.Singleton.GameResolution.X / 2, 124), "[action=MenuAccept] Accept   [action=MenuCancel] Back", Color.Black, Color.Transparent, Renderer.Alignment.Centered, Int32.MaxValue);
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((int)EngineSettings.Singleton.GameResolution.X / 2, 122), "[action=MenuAccept] Accept   [action=MenuCancel] Back", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Centered, Int32.MaxValue);
                }
                else
                {
                    // Scrollbar
                    if (_selection.Items.Count > 0 && _selection.Items.Count > _selection.MaxShownItems)
                    {
                        // Only shown when there are more items than rows.
                        const int barWidth = 6;
                        const int barPaddingRight = 12;
                        int barHeight = _selection.MaxShownItems * (int)_selection.Offset.Y;
                        int barY = (int)_selection.Position.Y - 11;

                        // The thumb's height is the visible share of the track, and its top
                        // follows BasePosition, the first row shown. For example, 13 rows at 18
                        // pixels make a 234 pixel track; with 26 items the thumb is 117 pixels
                        // tall and starts 117 pixels down when BasePosition is 13.
                        int barProgressHeight = _selection.MaxShownItems * barHeight / _selection.Items.Count;
                        int barProgressY = barY + (_selection.BasePosition * barHeight / _selection.Items.Count);

                        // This black outline one pixel below the pink frame serves as its shadow.
                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - barPaddingRight, barY + 1, barWidth, barHeight), Color.Black, 0f, false);

                        Renderer.Singleton.DrawBox(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - barPaddingRight, barProgressY, barWidth, barProgressHeight), new Color(216, 109, 125), 0f);
                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - barPaddingRight, barProgressY, barWidth, barProgressHeight + 1), new Color(255, 199, 215), 0f, false);

                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - barPaddingRight, barY, barWidth, barHeight), new Color(255, 199, 215), 0f, false);
                    }
                }

                Renderer.Singleton.DrawText(HeadingFont, new Vector2(0, 22), "SaveGame Editor   [action=MenuCancel] Exit & save prompt   F6: Close without saving   [action=MenuMoveLeft] [action=MenuMoveRight] Change values", Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(0, 20), "SaveGame Editor   [action=MenuCancel] Exit & save prompt   F6: Close without saving   [action=MenuMoveLeft] [action=MenuMoveRight] Change values", new Color(240, 209, 136), Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 37), _saveFilename, Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 35), _saveFilename, new Color(240, 209, 136), Color.Transparent);

                // The item list is hidden while the prompt is up.
                if (!_isAskingToSave)
                {
                    base.Render();
                }
            }
        }

        /// <summary>
        /// At the prompt the base accept is skipped, so the selected row does not react. Accepting
        /// then saves and leaves the exit to the next Tick. Prompt handling requires debug cheats.
        /// </summary>
        protected override void Accept()
        {
            if (!_isAskingToSave)
            {
                base.Accept();
            }

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (_isAskingToSave)
                {
                    Save();
                    _wantsToExit = true;
                }
            }
        }

        /// <summary>
        /// Opens the prompt from the list and, from the prompt, closes it again without saving.
        /// Base Cancel runs only when not at the prompt.
        /// </summary>
        protected override void Cancel()
        {
            if (!_isAskingToSave)
            {
                base.Cancel();
            }

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (_isAskingToSave)
                {
                    _isAskingToSave = false;
                }
                else
                {
                    _isAskingToSave = true;
                }
            }
        }

        protected override void PressedLeft()
        {
            base.PressedLeft();
        }

        protected override void PressedRight()
        {
            base.PressedRight();
        }

        /// <summary>
        /// Clears SaveDisabled and sets RequestSave on the current save; this method writes nothing
        /// itself.
        /// </summary>
        protected virtual void Save()
        {
            CurrentSave.SaveDisabled = false;
            CurrentSave.RequestSave = true;
        }

        protected virtual void BuildTree()
        {
            // The list is always emptied and the cursor returned to the top. Without debug cheats
            // the editor therefore opens blank, with _saveFilename left as it was.
            _selection.Items.Clear();
            _selection.Selection = 0;

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (CurrentSave != null)
                {
                    _saveFilename = CurrentSave.Filename;

                    foreach (Stat stat in CurrentSave.Stats)
                    {
                        // One row per stat. Positioning is refreshed after each add, so placement
                        // matches the growing list.
                        _selection.Items.Add(new SaveGameItemStat(stat));
                        _selection.RefreshPositioning();
                    }
                }
                else
                {
                    _saveFilename = "No savegame";
                }
            }
        }

        /// <summary>
        /// A row with its name on the left and its value right-aligned near the right edge;
        /// subclasses change Value through the protected setter.
        /// </summary>
        protected class SaveGameItem : SelectionItem
        {
            public string Name { get; private set; }
            public string Value { get; protected set; }

            public SaveGameItem(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
            {
                base.Render(pos, selected, alignment, renderPriority);
                Renderer renderer = Renderer.Singleton;
                // The selected row is tinted and shifted four pixels left. The black copy one
                // pixel lower is a shadow, and the value's anchor sits at the screen width minus
                // 36 from the row position.
                Color c = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
                Vector2 actualPos = selected ? pos - Vector2.UnitX * 4f : pos;

                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + actualPos + Vector2.UnitY, Name, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, Int32.MaxValue);
                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + actualPos, Name, c, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, Int32.MaxValue);

                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + actualPos + Vector2.UnitX * (EngineSettings.Singleton.GameResolution.X - 36f) + Vector2.UnitY, Value, Color.Black, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false, Int32.MaxValue);
                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + actualPos + Vector2.UnitX * (EngineSettings.Singleton.GameResolution.X - 36f), Value, c, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false, Int32.MaxValue);
            }
        }

        /// <summary>
        /// A row bound to one Stat: left and right change the stat itself, then refresh the shown
        /// text.
        /// </summary>
        protected class SaveGameItemStat : SaveGameItem
        {
            private readonly Stat _stat;

            /// <summary>
            /// The empty value given to the base is replaced at once by UpdateValue.
            /// </summary>
            public SaveGameItemStat(Stat stat) : base(stat.ID, "")
            {
                _stat = stat;
                UpdateValue();
            }

            private void UpdateValue()
            {
                // Discrete stats show as plain numbers. Others use N2, which gives two decimals
                // and current-culture group separators, e.g. 1234.5 as 1,234.50 under en-US.
                Value = _stat.StatType == Stat.StatTypeEnum.Discrete ? _stat.GetValue().ToString() : _stat.GetValue().ToString("N2");
            }

            public override void PressedLeft()
            {
                // Steps are 1 for discrete stats and 0.1 for the others.
                if (_stat.StatType == Stat.StatTypeEnum.Discrete)
                {
                    _stat.Decrement(1);
                }
                else
                {
                    _stat.Decrement(0.1f);
                }
                // Re-read after the change so the row shows the stat's resulting value.
                UpdateValue();
            }

            public override void PressedRight()
            {
                if (_stat.StatType == Stat.StatTypeEnum.Discrete)
                {
                    _stat.Increment(1);
                }
                else
                {
                    _stat.Increment(0.1f);
                }
                UpdateValue();
            }
        }
    }
}
