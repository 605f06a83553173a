/*
 * Implements a scrollable, cursor-driven list of SelectionItem entries for menus. Directional
 * presses go through GetDirection, which compares the screen positions of the current and next
 * selectable items, so up, down, left and right map onto MoveUp or MoveDown whatever the layout
 * axis. Both of those feed the Selection setter, which skips hidden or disabled entries and then
 * calls UpdateBasePosition to pick the first visible row. Setting BasePosition calls
 * RefreshPositioning, which lays out every item's Position2D relative to the control and places
 * the scroll arrows. Tick handles mouse hover and per-item updates, and Render draws the visible
 * window, cursors, confirm glyph, arrows and scroll thumb.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Attributes;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Player;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    public class SelectionMenuControl : MenuObject
    {
        /// <summary>
        /// Index into Items of the current selection, normally changed through Selection; Remove
        /// and Tick's mouse hover assign it directly, which bypasses the setter's skipping of
        /// unselectable items and its window update.
        /// </summary>
        private int _selectedItem;

        /// <summary>
        /// Index of the first item in the scrolled window; only BasePosition's setter writes it,
        /// and that setter re-lays out all items.
        /// </summary>
        private int _basePosition;

        private TextCase _textCase;

        private Texture2D _scrollArrow;

        private Texture2D _scrollThumb;

        /// <summary>
        /// Selection captured whenever IsMenuFocus is set; ResetToPreviousSelection restores it,
        /// and the open dropdown draws that item.
        /// </summary>
        private int _previousSelection;

        /// <summary>
        /// Holds the selection from before the Selection setter began skipping unselectable items;
        /// if the skip runs past either end without looping, the setter restores this index and
        /// clears it.
        /// </summary>
        private int? _lastValidSelection = null;

        /// <summary>
        /// Optional child object named "Cursor", looked up in Init outside editor mode and moved by
        /// UpdateCursorPosition.
        /// </summary>
        protected MenuObject _cursorChild;

        public List<SelectionItem> Items { get; set; } = new List<SelectionItem>();

        /// <summary>
        /// Minimum number of visible rows UpdateBasePosition tries to keep between the selection
        /// and either edge of the scrolled window.
        /// </summary>
        public int OffsetList { get; set; } = 1;

        /// <summary>
        /// Gates drawing of the cursor, the selection highlight and the confirm-button glyph; input
        /// handling does not read it.
        /// </summary>
        public bool Ready
        {
            get;
            set;
        } = true;


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("")]
        public AnimationID CursorAnimID { get; set; } = new AnimationID("");

        /// <summary>
        /// When non-empty, this animation is drawn beside every visible item that is not selected,
        /// at OffCursorOffset from it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("")]
        public AnimationID OffCursorAnimID { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Cursor animation is drawn over or under selection items.")]
        public bool CursorDrawnOver { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("")]
        public AnimationID ScrollUpAnimID { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("")]
        public AnimationID ScrollDownAnimID { get; set; } = new AnimationID("");

        /// <summary>
        /// With this off, the Selection setter keeps the index no larger than Items.Count -
        /// MaxShownItems and UpdateBasePosition makes it the top row, so moving scrolls the window
        /// one row at a time and no item is drawn highlighted.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("When set to false, will be a list you can scroll through without highlighting anything.")]
        public bool ShowSelection { get; set; } = true;

        /// <summary>
        /// Only the Selection setter reads this; GetNextItem wraps regardless, so at a non-looping
        /// end a press still reaches MoveUp or MoveDown, but the index does not change and no sound
        /// plays.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Will the selection loop around to the beginning or end when reaching list's extremity.")]
        public bool CanSelectionLoop { get; set; } = true;

        /// <summary>
        /// Added once per visible row by RefreshPositioning; it also scales arrow placement, the
        /// selection zone and the closed-dropdown shift.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Line offset between items.")]
        public Vector2 Offset { get; set; } = new Vector2(0f, 16f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Cursor Offset from selection.")]
        public Vector2 CursorOffset { get; set; } = new Vector2(-13f, -8f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Off Cursor Offset from selection.")]
        public Vector2 OffCursorOffset { get; set; } = new Vector2(-13f, -8f);

        /// <summary>
        /// The up arrow sits at ArrowOffset raised by the arrow's height; the down arrow uses the
        /// same X, placed below the last shown row.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Arrow offset from base position")]
        public Vector2 ArrowOffset { get; set; } = new Vector2(70f, -5f);

        /// <summary>
        /// An empty ID makes PlaySound fall back to the menu's default move-cursor sound.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Sound")]
        [Description("Sound to play when moving the cursor. If empty, will play game default sound.")]
        public SoundID MoveSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Sound")]
        [Description("Sound to play when confirming a selection. If empty, will play game default sound.")]
        public SoundID ConfirmSound { get; set; } = new SoundID();

        /// <summary>
        /// When on, Accept plays the denied sound for a disabled item, otherwise ConfirmSound or
        /// the menu default.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Sound")]
        [Description("When toggled off, will NOT play confirmation sound.")]
        public bool PlayConfirmSound { get; set; } = true;

        /// <summary>
        /// Scratch list filled by GetDefaultButtonsForAction and passed to the button renderer each
        /// time the confirm glyph is drawn; the same instance is reused for every draw.
        /// </summary>
        private List<int> _tempButtonList = new List<int>();

        /// <summary>
        /// Both cursor animators start hidden, with the main one defaulting to the engine's game
        /// cursor set and aligned to the screen; setting CursorAnim or OffCursorAnim to a non-empty
        /// path makes that animator visible.
        /// </summary>
        public SelectionMenuControl()
        {
            this._cursorAnim.AnimationSetPath = EngineSettings.Singleton.GameCursor;
            this._cursorAnim.AlignScreen = true;
            this._cursorAnim.Visible = false;
            this._offCursorAnim.Visible = false;
        }


        /// <summary>
        /// When on, the cursor, highlight, cursor child and confirm glyph are drawn as though the
        /// control had focus.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("CursorIsConfirmButton")]
        public bool RenderAsActiveWhenNotInFocus { get; set; }

        /// <summary>
        /// Changing focus snapshots the selection and re-lays out items, because RefreshPositioning
        /// shifts the list by one Offset while a dropdown is focused.
        /// </summary>
        public override bool IsMenuFocus
        {
            get
            {
                return base.IsMenuFocus;
            }
            set
            {
                base.IsMenuFocus = value;
                this._previousSelection = this.Selection;
                this.RefreshPositioning();
            }
        }

        /// <summary>
        /// When on, Render draws the MenuAccept button glyph to the left of the selected item,
        /// provided that item is selectable.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("CursorIsConfirmButton")]
        public bool CursorIsConfirmButton { get; set; }

        /// <summary>
        /// Size of the scrolled window. With 0, UpdateBasePosition does nothing, no arrows or thumb
        /// are drawn and every visible item is rendered.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Number of items displayed in the menu (0 to show all)")]
        public int MaxShownItems { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Item alignement")]
        public Renderer.Alignment Alignment { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("User individual item alignement or menu alignment")]
        public bool UseIndividualItemAlignement { get; set; }

        /// <summary>
        /// When closed (unfocused), only the selected item is drawn, in the first row; when open,
        /// the list moves by one Offset and the item selected at focus time is drawn as well.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Combo box style menu")]
        public bool DropdownMode { get; set; }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Animation set for the cursor")]
        public string CursorAnim
        {
            get
            {
                return this._cursorAnim.AnimationSetPath;
            }
            set
            {
                this._cursorAnim.AnimationSetPath = value;
                // An empty path hides the animator; any other value, including null, makes it
                // visible.
                this._cursorAnim.Visible = (value != "");
            }
        }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Animation set for the off cursor")]
        public string OffCursorAnim
        {
            get
            {
                return this._offCursorAnim.AnimationSetPath;
            }
            set
            {
                this._offCursorAnim.AnimationSetPath = value;
                this._offCursorAnim.Visible = (value != "");
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Color tint for the cursor.")]
        public Color CursorColor
        {
            get
            {
                return this._cursorAnim.AnimColor;
            }
            set
            {
                this._cursorAnim.AnimColor = value;
            }
        }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Color tint for the off cursor.")]
        public Color OffCursorColor
        {
            get
            {
                return this._offCursorAnim.AnimColor;
            }
            set
            {
                this._offCursorAnim.AnimColor = value;
            }
        }

        public Animator2d Cursor
        {
            get
            {
                return this._cursorAnim;
            }
        }

        public Animator2d OffCursor
        {
            get
            {
                return this._offCursorAnim;
            }
        }

        private Animator2d _cursorAnim = new Animator2d();

        private Animator2d _offCursorAnim = new Animator2d();

        private Vector2 _arrowUpPos = Vector2.Zero;

        private Vector2 _arrowDownPos = Vector2.Zero;

        private Animator2d _scrollArrowAnimUp = new Animator2d();

        private Animator2d _scrollArrowAnimDown = new Animator2d();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Affects rendering of text")]
        public TextCase Case
        {
            get
            {
                return this._textCase;
            }
            set
            {
                this._textCase = value;
                // Only the currently selected TextSelectionItem receives the new case here; Add
                // applies the case to items added afterwards.
                if (this.Items.Count > 0 && this.Selection < this.Items.Count && !this.AllHiddenOrDisabled() && this.Items[this.Selection] is TextSelectionItem)
                {
                    (this.Items[this.Selection] as TextSelectionItem).Case = this._textCase;
                }
            }
        }

        /// <summary>
        /// Null for an empty list, an out-of-range index, or when no item is selectable; most
        /// callers in this class use that null as their guard.
        /// </summary>
        public SelectionItem SelectedItem
        {
            get
            {
                if (this.Items.Count > 0 && this.Selection < this.Items.Count && !this.AllHiddenOrDisabled())
                {
                    return this.Items[this.Selection];
                }

                return null;
            }
        }

        public bool IsAtTop
        {
            get
            {
                return this.Selection == 0;
            }
        }

        /// <summary>
        /// Compares the raw index with the last index of Items; Hidden and Disabled flags are not
        /// considered, as in IsAtTop.
        /// </summary>
        public bool IsAtBottom
        {
            get
            {
                return this.Selection == this.Items.Count - 1;
            }
        }

        public int Selection
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                // direction is the step used when skipping unselectable items; a jump of more than
                // one, or of zero as in ResetSelection, is treated as moving down.
                int direction = value - this._selectedItem;
                int oldSelection = this._selectedItem;

                // Avoid infinite loop
                if (System.Math.Abs(direction) > 1 || direction == 0)
                {
                    direction = 1;
                }

                // Below zero, the index wraps to the last item when looping; otherwise, during a
                // skip, the pre-skip selection is restored and the setter stops; with no skip in
                // progress, the index is left unchanged.
                if (value < 0)
                {
                    if (this.CanSelectionLoop)
                    {
                        this._selectedItem = this.Items.Count - 1;
                    }
                    else if (this._lastValidSelection != null)
                    {
                        this._selectedItem = this._lastValidSelection.Value;
                        this._lastValidSelection = null;
                        this.UpdateBasePosition();
                        return;
                    }
                }
                else if (value >= this.Items.Count)
                {
                    // Past the end mirrors the case below zero: the index wraps to 0, or the
                    // pre-skip selection is restored.
                    if (this.CanSelectionLoop)
                    {
                        this._selectedItem = 0;
                    }
                    else if (this._lastValidSelection != null)
                    {
                        this._selectedItem = this._lastValidSelection.Value;
                        this._lastValidSelection = null;
                        this.UpdateBasePosition();
                        return;
                    }

                }
                else
                {
                    this._selectedItem = value;
                }

                // Example with Items A, B (hidden), C and A selected: Selection = 1 lands on B,
                // records 0 as the last valid index and recurses with 2, landing on C. Had C been
                // disabled with no looping, the next recursion (value 3) would restore 0 and
                // return, leaving the selection on A.
                if (this.Items.Count > 0 && !this.AllHiddenOrDisabled())
                {
                    if (this.Items[this._selectedItem].Hidden || (!this.AllowSelectingDisabled && this.Items[this._selectedItem].Disabled))
                    {
                        if (this._lastValidSelection == null)
                        {
                            this._lastValidSelection = oldSelection;
                        }
                        this.Selection += direction;
                        // Cleared after the recursive call returns, so the next independent move
                        // starts a fresh skip.
                        this._lastValidSelection = null;
                    }
                }

                // Without a highlight, the selection is the window's top row. Example with 10
                // items and 4 shown: moving down from 6 gives 7, which becomes 0; moving up from 0
                // with looping gives 9, which is pulled back to 6.
                if (!this.ShowSelection && this._selectedItem > this.Items.Count - this.MaxShownItems)
                {
                    if (direction > 0)
                    {
                        this._selectedItem = 0;
                    }
                    else if (direction < 0)
                    {
                        this._selectedItem = this.Items.Count - this.MaxShownItems;
                    }
                }
                // Every path through the setter, including the early restore returns, recomputes
                // the window.
                this.UpdateBasePosition();
            }
        }

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Scroll arrow texture file path")]
        public string ScrollArrowPath
        {
            get
            {
                return this._scrollArrowPath;
            }
            set
            {
                // Null clears the texture and stores an empty path, a non-empty path loads the
                // texture through ContextManager, and an empty string only changes the stored
                // path.
                _scrollArrowPath = value;
                if (value == null)
                {
                    this._scrollArrow = null;
                    this._scrollArrowPath = "";
                }
                else
                {
                    if (this._scrollArrowPath != "")
                    {
                        this._scrollArrow = ContextManager.Singleton.LoadContent<Texture2D>(this._scrollArrowPath);
                    }
                }
            }
        }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Scroll arrow animation file path")]
        public string ScrollArrowAnimationPath
        {
            get
            {
                return this._scrollArrowAnimUp.AnimationSetPath;
            }
            set
            {
                // One path drives both arrow animators; Reset and RenderEditor choose each one's
                // animation from ScrollUpAnimID and ScrollDownAnimID.
                this._scrollArrowAnimUp.AnimationSetPath = value;
                this._scrollArrowAnimDown.AnimationSetPath = value;
            }
        }

        private string _scrollArrowPath = "";

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Scroll thumb file path")]
        public string ScrollThumbPath
        {
            get
            {
                return this._scrollThumbPath;
            }
            set
            {
                _scrollThumbPath = value;
                if (value == null)
                {
                    this._scrollThumb = null;
                    this._scrollThumbPath = "";
                }
                else
                {
                    if (this._scrollThumbPath != "")
                    {
                        this._scrollThumb = ContextManager.Singleton.LoadContent<Texture2D>(this._scrollThumbPath);
                    }
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Vertical size offset for the Scroll Thumb range")]
        public float ScrollThumbVerticalSizeOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display")]
        [Description("Allow selecting disabled items.")]
        public bool AllowSelectingDisabled { get; set; }


        private string _scrollThumbPath = "";

        /// <summary>
        /// Every assignment, even of an unchanged value, re-lays out all items through
        /// RefreshPositioning.
        /// </summary>
        public int BasePosition
        {
            get
            {
                return this._basePosition;
            }
            set
            {
                this._basePosition = value;
                this.RefreshPositioning();
            }
        }

        /// <summary>
        /// Set by MoveUp or MoveDown when the index changed; cleared at the start of each Tick and
        /// by ResetSelection.
        /// </summary>
        public bool HasChanged { get; private set; }

        protected Vector2 _cursorChildOffset = Vector2.Zero;

        /// <summary>
        /// Counts items that are not hidden; disabled items are included.
        /// </summary>
        public int TotalVisibleItems
        {
            get
            {
                int count = 0;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (!this.Items[i].Hidden)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Gates the scroll arrows and thumb; Reset turns it back on.
        /// </summary>
        public bool ScrollVisible
        {
            get;
            set;
        }
        /// <summary>
        /// Binds each animation ID property to the animator it refers to, and initialises the off
        /// cursor only when it has an animation set path. Outside editor mode, it also records the
        /// cursor child's starting offset from the control.
        /// </summary>
        public override void Init()
        {
            base.Init();

            this._cursorAnim.Init();
            this.CursorAnimID.Source = _cursorAnim;
            this.ScrollUpAnimID.Source = this._scrollArrowAnimUp;
            this.ScrollDownAnimID.Source = this._scrollArrowAnimUp;
            this._scrollArrowAnimUp.Init();
            this._scrollArrowAnimDown.Init();

            if (!string.IsNullOrEmpty(this._offCursorAnim.AnimationSetPath))
            {
                this._offCursorAnim.Init();
                this.OffCursorAnimID.Source = this._offCursorAnim;
            }

            if (!ContextManager.Singleton.EditorMode)
            {
                this._cursorChild = (MenuObject)GetChildObject("Cursor");
                if (this._cursorChild != null)
                {
                    // Keeps the child's initial displacement from the control, so that
                    // UpdateCursorPosition can reproduce it relative to the selected item's zone.
                    this._cursorChildOffset = this.Position2D - this._cursorChild.Position2D;
                }
            }
        }

        /// <summary>
        /// An item counts as selectable when it is not hidden and is either enabled or allowed by
        /// AllowSelectingDisabled; an empty list returns true.
        /// </summary>
        public bool AllHiddenOrDisabled()
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.AllowSelectingDisabled || !this.Items[i].Disabled)
                {
                    if (!this.Items[i].Hidden)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A negative index appends; any other value inserts and shifts later items, and
        /// _selectedItem is not adjusted, so it then refers to whatever item occupies that index.
        /// </summary>
        public SelectionItem Add(SelectionItem selectionItem, int index = -1)
        {

            if (index >= 0)
            {
                this.Items.Insert(index, selectionItem);
            }
            else
            {
                this.Items.Add(selectionItem);
            }
            if (selectionItem is TextSelectionItem)
            {
                (selectionItem as TextSelectionItem).Case = this._textCase;
            }

            this.RefreshPositioning();
            return selectionItem;
        }

        /// <summary>
        /// Empties the list and returns selection and window to the start.
        /// </summary>
        public void Clear()
        {
            this.Items.Clear();
            this.ResetSelection();
        }

        /// <summary>
        /// Lets each item refresh itself, then recomputes the window from the current Hidden flags.
        /// </summary>
        public void Refresh()
        {

            foreach (SelectionItem item in this.Items)
            {



                item.Refresh();
            }
            this.UpdateBasePosition();
        }

        /// <summary>
        /// Clamps the index into the shorter list (0 when empty) without checking that the item
        /// there is selectable, then re-lays out.
        /// </summary>
        public void Remove(SelectionItem selectionItem)
        {
            this.Items.Remove(selectionItem);
            if (this._selectedItem >= this.Items.Count)
            {
                this._selectedItem = System.Math.Max(0, this.Items.Count - 1);
            }
            this.RefreshPositioning();
        }

        /// <summary>
        /// Unlike Accept, this checks neither CanAccept nor Disabled and plays no sound.
        /// </summary>
        public void Select()
        {

            if (this._selectedItem >= 0 && this._selectedItem < this.Items.Count)
            {
                this.Items[this._selectedItem].Select();
            }
        }

        /// <summary>
        /// Mouse handling applies only when the control is visible, the renderer has a mouse, menus
        /// allow it, and player 0 uses a keyboard or touch controller; Tick repeats the same gate
        /// twice.
        /// </summary>
        public bool IsMouseOverSelection()
        {
            if (Visible && !Renderer.Singleton.HasNoMouse)
            {
                if (EngineSettings.Singleton.MenuAllowMouse)
                {
                    if (PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Keyboard ||
                        PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Touch)
                    {
                        if (SelectedItem == null)
                        {
                            return false;
                        }

                        // Hit tests use the same alignment choice as rendering, either the item's
                        // own or the menu-wide one.
                        Renderer.Alignment alignement = UseIndividualItemAlignement ? SelectedItem.Alignement : Alignment;
             
                        return SelectedItem != null && SelectedItem.IsMouseOver(Position2D, alignement);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters: mouse hover may change the selection first, then a disabled selection is
        /// stepped forward, then items tick with their selected and hovered flags, and finally the
        /// hovered selected item receives mouse input.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            this.HasChanged = false;

            base.Tick(deltaTime);

            this._cursorAnim.Tick(deltaTime);

            this._offCursorAnim.Tick(deltaTime);

            if (Visible && !Renderer.Singleton.HasNoMouse)
            {

                if (EngineSettings.Singleton.MenuAllowMouse)
                {
                    InputManagerBase input = InputManagerBase.Singleton;

                    if (PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Keyboard ||
                        PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Touch)
                    {
                        // Hover is re-evaluated only when the mouse moved or was just clicked. The
                        // first item under the mouse that differs from the current one wins, and
                        // it is written straight into _selectedItem with no skipping, window
                        // update or HasChanged.
                        if (input.GetMouseDeltaPosition(0).Length() > 0 || input.IsMouseButtonJustClicked(SyrirenMouseButton.Left))
                        {

                            for (int i = 0; i < this.Items.Count; i++)
                            {
                                Renderer.Alignment align = this.UseIndividualItemAlignement ? this.Items[i].Alignement : this.Alignment;
                                if (this.Items[i].IsMouseOver(Position2D, align) && this._selectedItem != i)
                                {
                                    this._selectedItem = i;
                                    this.PlaySound();
                                    break;
                                }
                            }
                        }


                    }
                }

            }

            // While focused, a selected item that has become disabled is stepped past in the
            // downward direction; this is skipped when nothing is selectable.
            if (this.IsMenuFocus && this.SelectedItem != null && !this.AllowSelectingDisabled && this.SelectedItem.Disabled && !this.AllHiddenOrDisabled())
            {
                this.Selection++;
            }
            for (int j = 0; j < this.Items.Count; j++)
            {
                // The hovered flag is true only for the selected item, and only while the mouse is
                // over it.
                this.Items[j].Tick(this.Selection == j, this.Selection == j && this.IsMouseOverSelection(), deltaTime);
            }


            if (Visible && !Renderer.Singleton.HasNoMouse)
            {
                if (EngineSettings.Singleton.MenuAllowMouse)
                {
                    InputManagerBase input = InputManagerBase.Singleton;

                    if (PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Keyboard ||
                        PlayerManager.Singleton.Players[0].Controller.GetControllerType() == SyrirenInputType.Touch)
                    {

                        if (this.IsMouseOverSelection())
                        {
                            Renderer.Alignment align = this.UseIndividualItemAlignement ? this.SelectedItem.Alignement : this.Alignment;

                            // The held-button state is passed here, whereas hover selection reacts
                            // to a just-clicked press.
                            this.SelectedItem.HandleMouseHover(
                                input.GetMousePosition(),
                                input.IsMouseButtonClicked(SyrirenMouseButton.Left),
                                Position2D,
                                align);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The sound, cursor animation restart and HasChanged happen only when the index actually
        /// changed, so a blocked move at a non-looping end is silent.
        /// </summary>
        public void MoveUp()
        {
            if (this.Items.Count > 0)
            {
                int selection = this.Selection;
                this.Selection--;
                if (this.Selection != selection)
                {
                    this.PlaySound();
                    if (this._cursorAnim != null)
                    {
                        this._cursorAnim.Reset();
                    }

                    this.HasChanged = true;
                }
            }
        }

        public void MoveDown()
        {
            if (this.Items.Count > 0)
            {
                int selection = this.Selection;
                this.Selection++;
                if (this.Selection != selection)
                {
                    this.PlaySound();
                    if (this._cursorAnim != null)
                    {
                        this._cursorAnim.Reset();
                    }
                    this.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns a unit vector on the axis where the next selectable item differs most: +1 when
        /// that item has the smaller coordinate (above or left on screen), -1 otherwise, negated on
        /// wrap. Example with Offset (0, 16): from index 2 at Y 32, the previous item at Y 16 gives
        /// (0, 1); from index 0, the previous item wraps to the last one lower down, so -1 flips to
        /// (0, 1). The result is zero when nothing else is selectable.
        /// </summary>
        private Vector2 GetDirection(bool up)
        {
            Vector2 dir = Vector2.Zero;
            SelectionItem selected = this.SelectedItem;
            if (selected != null && this.Items.Count > 1)
            {
                bool wrapped = false;
                SelectionItem other = this.GetNextItem(up, out wrapped);
                if (other != null && other != selected)
                {
                    if (System.Math.Abs(selected.Position2D.X - other.Position2D.X) > System.Math.Abs(selected.Position2D.Y - other.Position2D.Y))
                    {
                        dir.X = (selected.Position2D.X > other.Position2D.X) ? 1 : -1;
                    }
                    else
                    {
                        dir.Y = (selected.Position2D.Y > other.Position2D.Y) ? 1 : -1;
                    }
                    if (wrapped)
                    {
                        dir *= -1;
                    }
                }
            }
            return dir;
        }

        /// <summary>
        /// Steps from the selection in the given order, wrapping at either end and setting wrapped,
        /// until it finds a selectable item; if it gets back to the current selection, it returns
        /// null.
        /// </summary>
        private SelectionItem GetNextItem(bool up, out bool wrapped)
        {
            wrapped = false;

            if (this.SelectedItem != null)
            {
                int start = this.Selection;
                start += (up) ? -1 : 1;

                while (start != this.Selection)
                {
                    if (start < 0)
                    {
                        start = this.Items.Count - 1;
                        wrapped = true;
                    }
                    else if (start >= this.Items.Count)
                    {
                        start = 0;
                        wrapped = true;
                    }

                    if (this.AllowSelectingDisabled || !this.Items[start].Disabled)
                    {
                        if (!this.Items[start].Hidden)
                        {
                            return this.Items[start];
                        }
                    }

                    start += (up) ? -1 : 1;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves toward whichever neighbour lies below on screen: MoveUp if the previous item is
        /// below, as in a list laid out upwards, otherwise MoveDown if the next item is below. If
        /// neither is below, nothing moves.
        /// </summary>
        public override void PressedDown()
        {
            base.PressedDown();
            if (this.GetDirection(true).Y < 0)
            {
                this.MoveUp();
                return;
            }
            if (this.GetDirection(false).Y < 0)
            {
                this.MoveDown();
            }
        }

        /// <summary>
        /// Mirror of PressedDown: moves toward whichever neighbour lies above.
        /// </summary>
        public override void PressedUp()
        {
            base.PressedUp();
            if (this.GetDirection(true).Y > 0)
            {
                this.MoveUp();
                return;
            }
            if (this.GetDirection(false).Y > 0)
            {
                this.MoveDown();
            }
        }

        /// <summary>
        /// Moves toward the neighbour on the left, then forwards the press to whichever item is
        /// selected after the move.
        /// </summary>
        public override void PressedLeft()
        {
            base.PressedLeft();
            if (this.GetDirection(true).X > 0)
            {
                this.MoveUp();
            }
            else if (this.GetDirection(false).X > 0)
            {
                this.MoveDown();
            }

            if (this.SelectedItem != null)
            {
                SelectedItem.PressedLeft();
            }

        }

        /// <summary>
        /// Mirror of PressedLeft for the neighbour on the right.
        /// </summary>
        public override void PressedRight()
        {
            base.PressedRight();
            if (this.GetDirection(true).X < 0)
            {
                this.MoveUp();
            }
            else if (this.GetDirection(false).X < 0)
            {
                this.MoveDown();
            }

            if (this.SelectedItem != null)
            {
                SelectedItem.PressedRight();
            }
        }

        /// <summary>
        /// Requires an item whose CanAccept is true. A disabled item, which is reachable only with
        /// AllowSelectingDisabled, is still selected but plays the denied sound.
        /// </summary>
        public override void Accept()
        {
            base.Accept();

            if (this.SelectedItem != null && this.SelectedItem.CanAccept)
            {
                this.SelectedItem.Select();

                if (this.PlayConfirmSound)
                {

                    if (this.SelectedItem.Disabled)
                        AudioManagerBase.Singleton.PlaySound(MenuSettings.Singleton.MenuDeniedSound);
                    else if (this.ConfirmSound.IsEmpty)
                    {
                        AudioManagerBase.Singleton.PlaySound(MenuSettings.Singleton.MenuConfirmSound);
                    }
                    else
                    {
                        AudioManagerBase.Singleton.PlaySound(this.ConfirmSound);
                    }
                }
            }
        }




        /// <summary>
        /// The X and Y menu actions are forwarded only to the selected item, if any.
        /// </summary>
        public override void MenuActionX()
        {
            base.MenuActionX();
            if (this.SelectedItem != null)
            {
                this.SelectedItem.MenuActionX();
            }
        }

        public override void MenuActionY()
        {
            base.MenuActionY();
            if (this.SelectedItem != null)
            {
                this.SelectedItem.MenuActionY();
            }

        }

        /// <summary>
        /// Goes through the setter, so skipping and window recomputation apply; a jump of more than
        /// one counts as moving down.
        /// </summary>
        public void ResetToPreviousSelection()
        {
            this.Selection = this._previousSelection;
        }

        /// <summary>
        /// Does nothing unless MaxShownItems &gt; 0 and the list is non-empty. With a highlight, it
        /// counts the visible items from the window top up to the selection and rebuilds the window
        /// when too few or too many sit above it. Without a highlight, the selection becomes the
        /// top row.
        /// </summary>
        private void UpdateBasePosition()
        {


            if (MaxShownItems > 0 && Items.Count > 0)
            {

                if (this.ShowSelection)
                {
                    int total = 0;

                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (!Items[i].Hidden)
                        {
                            if (i >= BasePosition && i < Selection)
                                total++;
                        }
                    }

                    int finalOffsetList = System.Math.Min(Items.Count, OffsetList);

                    // Example with 10 visible items, MaxShownItems 4, OffsetList 1 and
                    // BasePosition 0: selecting 3 gives total 3 ≥ 4 - 1, so it walks forward one
                    // item to 4 and back four to 1, giving a window of 1 to 4. Selecting 1 from
                    // there gives total 0 < 1, so it walks forward 4 - 2 = 2 items to 3 and back
                    // to 0.
                    if (total < finalOffsetList || total >= MaxShownItems - OffsetList)
                    {
                        bool bigListMode = total >= MaxShownItems - OffsetList;

                        int finalPos = Selection;
                        total = 0;
                        // frontListDisabled is the number of visible rows wanted after the
                        // selection; the forward walk stops early at the end of the list, and the
                        // backward walk then fills the window up from the last item.
                        int frontListDisabled = bigListMode ? OffsetList : MaxShownItems - (OffsetList + 1);
                        int totalDisabled = Selection;
                        for (int i = totalDisabled + 1; i < Items.Count; i++)
                        {
                            if (frontListDisabled <= 0)
                                break;
                            if (!Items[i].Hidden)
                            {
                                frontListDisabled--;
                                totalDisabled = i;
                            }
                        }

                        // Only visible items count toward MaxShownItems, so the window starts at
                        // the earliest visible item that still fits.
                        for (int i = totalDisabled; i >= 0; i--)
                        {
                            if (total >= MaxShownItems)
                                break;
                            if (!Items[i].Hidden)
                            {
                                finalPos = i;
                                total++;
                            }
                        }

                        BasePosition = finalPos;

                        return;
                    }
                    else if (Selection < BasePosition + OffsetList)
                    {
                        // Reached when neither edge test fires yet the selection is inside the top
                        // margin, for example with OffsetList 0 and the selection above the
                        // window; the top moves back OffsetList visible items from the selection.
                        int finalPos = Selection;
                        int i = OffsetList;
                        int backListSafeMargin = finalPos - 1;
                        for (; backListSafeMargin >= 0 && i > 0; backListSafeMargin--)
                        {
                            if (!Items[backListSafeMargin].Hidden)
                            {
                                i--;
                                finalPos = backListSafeMargin;
                            }
                        }

                        BasePosition = finalPos;

                        return;
                    }
                }
                else
                {
                    // The Selection setter has already capped the index at Items.Count -
                    // MaxShownItems in this mode.
                    BasePosition = Selection;
                }
            }
        }

        /// <summary>
        /// Shared by key moves and mouse hover.
        /// </summary>
        private void PlaySound()
        {
            if (this.MoveSound.IsEmpty)
                AudioManagerBase.Singleton.PlaySound(MenuSettings.Singleton.MenuMoveCursorSound);
            else
                AudioManagerBase.Singleton.PlaySound(this.MoveSound);
        }

        /// <summary>
        /// Hit-tests every item, Hidden included, with the same alignment rule as rendering.
        /// </summary>
        public bool IsMouseOverAnItem()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Renderer.Alignment align = this.UseIndividualItemAlignement ? this.Items[i].Alignement : this.Alignment;
                if (this.Items[i].IsMouseOver(Position2D, align))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restarts both cursor animators and picks their animations from the ID properties, and
        /// sets the scroll arrow animations when their IDs are valid. It then returns the selection
        /// and window to the start and shows the scroll indicators again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this._cursorAnim.Reset();

            if (this.ScrollDownAnimID.IsValid)
                this._scrollArrowAnimDown.CurrentAnimationID = this.ScrollDownAnimID.GetAnimID();
            if (this.ScrollUpAnimID.IsValid)
                this._scrollArrowAnimUp.CurrentAnimationID = this.ScrollUpAnimID.GetAnimID();

            if (!this.CursorAnimID.IsEmpty)
                this._cursorAnim.CurrentAnimationName = this.CursorAnimID.ID;

            this._offCursorAnim.Reset();

            if (!this.OffCursorAnimID.IsEmpty)
                this._offCursorAnim.CurrentAnimationName = this.OffCursorAnimID.ID;

            this.ResetSelection();

            this.ScrollVisible = true;

        }

        /// <summary>
        /// _selectedItem is zeroed first, so the setter sees a zero step, which it treats as moving
        /// down; if item 0 is not selectable, the selection advances to the first item that is.
        /// </summary>
        public void ResetSelection()
        {
            this.BasePosition = 0;
            this._selectedItem = 0;
            this.Selection = 0;
            this.HasChanged = false;
        }

        /// <summary>
        /// Draws only when Ready, something is selectable, the control is active, and a cursor
        /// animation ID is set; its position comes from Render or RefreshPositioning.
        /// </summary>
        private void RenderCursor()
        {
            if (Ready)
            {
                if (this.Items.Count > 0 && !this.AllHiddenOrDisabled())
                {


                    if (this.IsMenuFocus || this.RenderAsActiveWhenNotInFocus)
                    {
                        if (!this.CursorAnimID.IsEmpty)
                        {
                            this._cursorAnim.Render();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the cursor child only while the control is active and an item is selected, and
        /// places it at the bottom-left of that item's zone minus the offset recorded in Init.
        /// </summary>
        protected virtual void UpdateCursorPosition()
        {
            if (this._cursorChild != null)
            {
                this._cursorChild.Visible = ((this.IsMenuFocus || this.RenderAsActiveWhenNotInFocus) && (this.SelectedItem != null));
                if (this.SelectedItem != null)
                {
                    // The alignment and the zone both come from the current selection.
                    Renderer.Alignment align = this.UseIndividualItemAlignement ? this.SelectedItem.Alignement : this.Alignment;
                    Rectangle com = this.SelectedItem.GetSelectionZone(Position2D, align);
                    this._cursorChild.Position2D = SyrirenMath.BottomLeft(com) - this._cursorChildOffset;
                }

            }
        }

        /// <summary>
        /// Arrows are drawn only when the window hides some items, or in editor mode. A texture
        /// takes precedence over the animation, its down copy is drawn flipped vertically, and a
        /// renderer-forced text colour tints it.
        /// </summary>
        private void RenderScrollArrows()
        {
            if (this.ScrollVisible)
            {
                if (this.MaxShownItems > 0 && (this.MaxShownItems < this.Items.Count || ContextManager.Singleton.EditorMode))
                {
                    Renderer r = Renderer.Singleton;

                    Color col = r.ForcedTextColor != null ? r.ForcedTextColor.Value : Color.White;

                    if (this._scrollArrow != null)
                    {
                        r.DrawTexture(this._scrollArrow, Vector2.Zero, Vector2.Zero, Position2D + this._arrowUpPos,
                            Vector2.Zero, col, GetRenderPriority());
                        r.DrawTexture(this._scrollArrow, Vector2.Zero, Vector2.Zero, Position2D + this._arrowDownPos,
                            Vector2.Zero, 0f, Vector2.Zero, SpriteEffects.FlipVertically, col, GetRenderPriority());

                    }
                    else if (!string.IsNullOrEmpty(ScrollArrowAnimationPath))
                    {

                        this._scrollArrowAnimUp.SetPosition(Position2D + this._arrowUpPos);
                        this._scrollArrowAnimUp.Render();

                        this._scrollArrowAnimDown.SetPosition(Position2D + this._arrowDownPos);
                        this._scrollArrowAnimDown.Render();
                    }


                }
            }
        }

        /// <summary>
        /// UpdateCursorPosition runs before base.Render, so the cursor child has its new position
        /// before base rendering.
        /// </summary>
        public override void Render()
        {
            this.UpdateCursorPosition();
            base.Render();
            if (Visible)
            {
                Renderer r = Renderer.Singleton;
                if (this.Items.Count > 0 && this.Selection < this.Items.Count)
                {
                    // The cursor follows the selected item's laid-out position, so it moves with
                    // the scroll window.
                    this._cursorAnim.SetPosition(this.CursorOffset + Position2D + this.Items[this.Selection].Position2D);
                }

                this.RenderScrollArrows();

                if (this.ScrollVisible)
                {
                    if (this._scrollThumb != null && this.MaxShownItems > 0)
                    {
                        if (this.MaxShownItems < this.Items.Count || ContextManager.Singleton.EditorMode)
                        {
                            int basePos = this.BasePosition;
                            // The thumb moves down from the up arrow's Y over a span of
                            // ScrollThumbVerticalSizeOffset plus the down arrow's Y minus 1, in
                            // proportion to BasePosition / (Items.Count - MaxShownItems). For
                            // example, 10 items with 4 shown and BasePosition 3 place it halfway
                            // down. In editor mode, max is 0, so no thumb is drawn.
                            int max = ContextManager.Singleton.EditorMode ? 0 : this.Items.Count - this.MaxShownItems;

                            if (max > 0)
                            {
                                Color col = r.ForcedTextColor != null ? r.ForcedTextColor.Value : Color.White;
                                Vector2 pos = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y + ((basePos / (float)max) * (ScrollThumbVerticalSizeOffset + (this._arrowDownPos.Y - 1))));
                                r.DrawTexture(this._scrollThumb, Vector2.Zero, Vector2.Zero, this.Position2D + pos, Vector2.Zero, col, GetRenderPriority());
                            }
                        }
                    }
                }
                int maximumItem = this.MaxShownItems > 0 ? this.MaxShownItems : this.Items.Count;
                int firstItem = this.BasePosition;
                Vector2 pos2 = Position2D;
                // Closed dropdown: only the selected item is drawn, with the origin moved back by
                // its distance from BasePosition so it lands in the first row; for example, Offset
                // (0, 16), BasePosition 0 and Selection 3 shift the origin by 48.
                if (!ContextManager.Singleton.EditorMode && DropdownMode && !IsMenuFocus)
                {
                    maximumItem = 1;
                    firstItem = Selection;
                    pos2 -= Offset * (Selection - BasePosition);
                }

                // Open dropdown: the item selected when focus arrived is drawn unhighlighted at an
                // origin offset by its own position, while RefreshPositioning has moved the list
                // by one Offset.
                if (DropdownMode && IsMenuFocus)
                {
                    Renderer.Alignment alignement = this.UseIndividualItemAlignement ? this.Items[_previousSelection].Alignement : this.Alignment;
                    Items[_previousSelection].Render(Position2D - Items[_previousSelection].Position2D, false, alignement, GetRenderPriority());
                }

                int totalItemRendered = 0;

                // The cursor is drawn before the items when CursorDrawnOver is off and after them
                // when it is on; each off-cursor follows the same order relative to its item.
                if (!CursorDrawnOver)
                    this.RenderCursor();

                // Starts at the window top and counts only visible items toward maximumItem, so
                // hidden items take no row.
                for (int i = firstItem; totalItemRendered < maximumItem && i < this.Items.Count; i++)
                {
                    if (!this.Items[i].Hidden)
                    {

                        if (this.CursorIsConfirmButton && this.Items.Count > 0 && this.Selection < this.Items.Count && i == this.Selection && this.Ready)
                        {
                            if (this.AllowSelectingDisabled || !this.Items[i].Disabled)
                            {
                                if (this.IsMenuFocus || this.RenderAsActiveWhenNotInFocus)
                                {
                                    GamePadButtonType btnType;

                                    // Falls back to MenuController.DefaultController when no
                                    // controller is assigned.
                                    BaseController.GetDefaultButtonsForAction(this.Controller == null ? MenuController.DefaultController : this.Controller,
                                        (this.Controller == null ? MenuController.DefaultController : this.Controller).MenuAccept, out btnType, this._tempButtonList);

                                    int count = 1;

                                    Vector2 size = r.ButtonRender.MeasureButtonCombo(btnType, _tempButtonList, count);
                                    // Subtracting offset lowers the glyph by a quarter of its
                                    // measured height; the glyph is right-aligned two pixels left
                                    // of the item's origin.
                                    Vector2 offset = new Vector2(0, -size.Y / 4.0f);

                                    r.ButtonRender.RenderButtonCombo(
                                        btnType, this._tempButtonList, count,
                                        Position2D + this.Items[i].Position2D - new Vector2(2, 0) - offset,
                                        Renderer.Alignment.Right, Color.White, GetRenderPriority(), false);
                                }
                            }
                        }

                        bool selected = i == this.Selection;

                        if (!selected && !this.CursorDrawnOver && !this.OffCursorAnimID.IsEmpty)
                        {
                            this._offCursorAnim.SetPosition(this.OffCursorOffset + Position2D + this.Items[i].Position2D);
                            this._offCursorAnim.Render();
                        }

                        Renderer.Alignment alignement = this.UseIndividualItemAlignement ? this.Items[i].Alignement : this.Alignment;

                        // An item is highlighted only when it is selected, Ready is set, the item
                        // is selectable, the control is active and ShowSelection is on.
                        this.Items[i].Render(pos2, selected && Ready && (AllowSelectingDisabled || !Items[i].Disabled) && (this.IsMenuFocus || this.RenderAsActiveWhenNotInFocus) && this.ShowSelection, alignement, GetRenderPriority());

                        totalItemRendered++;

                        if (!selected && this.CursorDrawnOver && !this.OffCursorAnimID.IsEmpty)
                        {
                            this._offCursorAnim.SetPosition(this.OffCursorOffset + Position2D + this.Items[i].Position2D);
                            this._offCursorAnim.Render();
                        }
                    }
                }


                if (this.CursorDrawnOver)
                    this.RenderCursor();


            }
        }

        /// <summary>
        /// Editor preview: draws placeholder "Item n" labels for MaxShownItems rows (two when it is
        /// 0), both cursors at their offsets, and the confirm glyph when enabled. It also draws the
        /// scroll thumb at the top of its range, plus a green-tinted copy at the bottom while
        /// Selected is true.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            Renderer r = Renderer.Singleton;

            int firstTotal = this.MaxShownItems > 0 ? this.MaxShownItems : 2;
            Vector2 pos2 = Position2D;

            if (this.ScrollUpAnimID.IsValid)
                this._scrollArrowAnimUp.CurrentAnimationID = this.ScrollUpAnimID.GetAnimID();
            if (this.ScrollDownAnimID.IsValid)
                this._scrollArrowAnimDown.CurrentAnimationID = this.ScrollDownAnimID.GetAnimID();

            if (!this.CursorAnimID.IsEmpty && this._cursorAnim.CurrentAnimationID != this.CursorAnimID.GetAnimID())
                this._cursorAnim.CurrentAnimationID = this.CursorAnimID.GetAnimID();
            _cursorAnim.SetPosition(this.CursorOffset + Position2D);
            _cursorAnim.Render();

            if (!this.OffCursorAnimID.IsEmpty && this._offCursorAnim.CurrentAnimationID != this.OffCursorAnimID.GetAnimID())
                this._offCursorAnim.CurrentAnimationID = this.OffCursorAnimID.GetAnimID();

            _offCursorAnim.SetPosition(this.OffCursorOffset + Position2D + this.Offset);
            _offCursorAnim.Render();

            for (int i = 0; i < firstTotal; i++)
            {
                r.DrawTextAligned(r.DebugFontID, pos2, "Item " + (i + 1).ToString(), Color.White, Color.Transparent, Alignment, int.MaxValue, 0);
                pos2 += Offset;
            }
            if (this.CursorIsConfirmButton)
            {
                GamePadButtonType btn;
                BaseController.GetDefaultButtonsForAction(this.Controller == null ? MenuController.DefaultController : this.Controller, this.Controller.MenuAccept, out btn, this._tempButtonList);

                r.ButtonRender.RenderButtonCombo(btn, this._tempButtonList, 0, Position2D - this.CursorOffset, Renderer.Alignment.Right, Color.White, 0, false);
            }

            Vector2 nomSize = this._scrollArrow != null ? new Vector2(this._scrollArrow.Width, this._scrollArrow.Height) : Vector2.Zero;
            if (!string.IsNullOrEmpty(ScrollArrowAnimationPath))
            {
                Rectangle frame = this._scrollArrowAnimUp.GetCurrentFrameRect();
                nomSize = new Vector2(frame.Width, frame.Height);
            }

            // Same arrow formula as RefreshPositioning, but driven by the preview row count rather
            // than the real item count.
            this._arrowDownPos = (float)firstTotal * this.Offset + new Vector2(this.ArrowOffset.X, -ArrowOffset.Y - nomSize.Y);
            this._arrowUpPos = ArrowOffset + new Vector2(0, -nomSize.Y);

            if (this._scrollThumb != null)
            {
                Color col = r.ForcedTextColor != null ? r.ForcedTextColor.Value : Color.White;

                Vector2 pos3 = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y);
                Vector2 pos4 = new Vector2(ArrowOffset.X - 1, _arrowUpPos.Y + ScrollThumbVerticalSizeOffset + (this._arrowDownPos.Y - 1));

                r.DrawTexture(this._scrollThumb, Vector2.Zero, Vector2.Zero, this.Position2D + pos3, Vector2.Zero, col, GetRenderPriority());

                if (this.Selected)
                {
                    r.DrawTexture(this._scrollThumb, Vector2.Zero, Vector2.Zero, this.Position2D + pos4, Vector2.Zero, new Color(127, 255, 127, 192), GetRenderPriority());
                }
            }
        }

        /// <summary>
        /// The zone's size is the shown row count times Offset, at least 40 by 16, with its top
        /// raised by the first item's height. For example, MaxShownItems 0, 5 items and Offset (0,
        /// 16) give 40 by 80. With no items, the height comes from the debug font and the row count
        /// from MaxShownItems.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {

            Vector2 measure = Vector2.Zero;

            int total = this.MaxShownItems;

            if (Items.Count == 0)
            {
                measure = Renderer.Singleton.MeasureString(Renderer.Singleton.DebugFontID, "TEST");
            }
            else
            {
                Rectangle rect = Items[0].GetSelectionZone(Vector2.Zero, UseIndividualItemAlignement ? Items[0].Alignement : Alignment);
                measure = new Vector2(rect.Width, rect.Height);

                total = total > 0 ? System.Math.Min(total, Items.Count) : Items.Count;
            }

            return new Rectangle((int)Position.X, (int)(Position.Y - measure.Y), (int)System.Math.Max(40f, total * this.Offset.X), (int)System.Math.Max(16f, total * this.Offset.Y));
        }

        /// <summary>
        /// Lays items out in a chain that starts BasePosition rows before the origin, so the
        /// window's first item lands on it; with Offset (0, 16) and BasePosition 2, items 0, 1 and
        /// 2 get Y -32, -16 and 0. Hidden items before BasePosition still advance the chain, while
        /// hidden items after it share the next item's spot.
        /// </summary>
        public void RefreshPositioning()
        {
            Vector2 currPos = -(this.BasePosition * this.Offset);
            if (IsMenuFocus && DropdownMode)
            {
                currPos += this.Offset;
            }
            int total = this.MaxShownItems > 0 ? this.MaxShownItems : this.Items.Count;

            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Position2D = currPos;
                if (!Items[i].Hidden)
                {
                    currPos += this.Offset;
                }
                else if (i < this.BasePosition)
                {
                    currPos += this.Offset;
                }
            }

            // Arrow size comes from the texture, or from the up animator's current frame when an
            // animation path is set; both arrows are raised by its height.
            Vector2 nomSize = this._scrollArrow != null ? new Vector2(this._scrollArrow.Width, this._scrollArrow.Height) : Vector2.Zero;
            if (!string.IsNullOrEmpty(ScrollArrowAnimationPath))
            {
                Rectangle frame = this._scrollArrowAnimUp.GetCurrentFrameRect();
                nomSize = new Vector2(frame.Width, frame.Height);
            }

            // Example with 4 shown rows, Offset (0, 16), ArrowOffset (70, -5) and an arrow 8 high:
            // the up arrow is at (70, -13) and the down arrow at (0, 64) + (70, 5 - 8) = (70, 61).
            this._arrowDownPos = (float)total * this.Offset + new Vector2(this.ArrowOffset.X, -ArrowOffset.Y - nomSize.Y);
            this._arrowUpPos = ArrowOffset + new Vector2(0, -nomSize.Y);

            // Keeps the cursor on the selected item after its position changed.
            if (Items.Count > 0 && Selection < Items.Count)
                this._cursorAnim.SetPosition(this.CursorOffset + Position2D + this.Items[Selection].Position2D);
        }
    }
}
