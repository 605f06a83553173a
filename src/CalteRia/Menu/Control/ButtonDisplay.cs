/*
 * Shows a row or column of menu prompts, each pairing the controller buttons bound to a menu
 * action with a label, an optional icon and optional secondary text. Each MenuButtons flag maps to
 * a slot at the position of its highest set bit, and that slot indexes the per-button text, icon
 * and secondary-text arrays. RefreshLayout measures every active, unhidden button in
 * MenuButtonsOrder and computes the start position and total size. Render and Tick walk the same
 * order with the same spacing, one to draw and one to hit-test the mouse. Setters that affect
 * sizing mark the layout dirty, and both Render and Tick refresh it before using positions. Tick
 * also keeps held-action timers and tracks hover and clicks.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Localisation;


#endregion

namespace CalteRia.Menu.Control
{

    #region Class ButtonDisplay

    public class ButtonDisplay
    {

        #region Fields

        /// <summary>
        /// Seconds an action must be held for the held-progress bar to fill; Tick caps each timer
        /// at this value and Render divides by it.
        /// </summary>
        public const float HELD_ACTION_DURATION = 1;

        /// <summary>
        /// Order used for layout, drawing and hit-testing when no override is set; a listed flag is
        /// still skipped unless it is set in ActiveButtons.
        /// </summary>
        private static readonly MenuButtons[] DEFAULT_MENU_BUTTONS_ORDER = new[]
        {
            MenuButtons.MenuActionX,
            MenuButtons.MenuActionY,
            MenuButtons.MenuActionLB,
            MenuButtons.MenuActionRB,
            MenuButtons.MenuPause,
            MenuButtons.MenuStart,
            MenuButtons.Accept,
            MenuButtons.Back,
            MenuButtons.RS,
            MenuButtons.Cancel,
        };

        /// <summary>
        /// An assigned override replaces the default list entirely rather than extending it.
        /// </summary>
        private MenuButtons[] MenuButtonsOrder
        {
            get
            {
                if (_overrideMenuButtonsOrder == null)
                {
                    return DEFAULT_MENU_BUTTONS_ORDER;
                }
                return _overrideMenuButtonsOrder;
            }
        }

        private Vector2 StartPos { get { return _startPos; } }
        private Vector2 Size { get { return _size; } }

        /// <summary>
        /// Computed by RefreshLayout; hit boxes in Tick extend upward from the pen position, so
        /// _startPos marks the bottom-left of the first button and _size the full extent of the
        /// display.
        /// </summary>
        private Vector2 _startPos = Vector2.Zero;
        private Vector2 _size = Vector2.Zero;

        /// <summary>
        /// The per-slot arrays here are indexed by FindMostSignificantBit of a MenuButtons flag,
        /// not by position in MenuButtonsOrder; the constructor sizes them for 28 slots.
        /// </summary>
        private LocID[] _buttonLocID;
        /// <summary>
        /// Unlike the slot arrays, indexed by position in MenuButtonsOrder and sized from the
        /// default order's length.
        /// </summary>
        private float[] _heldButtonTimer;
        /// <summary>
        /// Label text after case conversion, filled by RefreshLayout and read by Render and Tick;
        /// it is an empty string for slots that have an icon.
        /// </summary>
        private string[] _buttonCachedText;
        /// <summary>
        /// When non-null, used in place of the slot's LocID string.
        /// </summary>
        private string[] _buttonOverrideText;
        private AnimationID[] _iconID;

        private bool _isVertical;

        /// <summary>
        /// Set by every setter that changes what or how buttons are measured; cleared only when
        /// RefreshLayout finishes with a renderer controller and no zero-width button combos.
        /// </summary>
        private bool _layoutDirty;

        private FontID _font = new FontID();

        /// <summary>
        /// Hover and flash indices are positions in MenuButtonsOrder, with -1 meaning none; the
        /// flash colour applies only while the flash timer is above zero.
        /// </summary>
        private int _hoverButtonIndex = -1;
        private int _flashButtonIndex = -1;
        private float _flashButtonTimer;

        /// <summary>
        /// Bottom-right anchor of the display; the initializer puts it 9 pixels in from the
        /// bottom-right of the game resolution, and the constructor replaces it with its argument.
        /// </summary>
        public Vector2 Origin { get; set; } = EngineSettings.Singleton.GameResolution + new Vector2(-9, -9);

        public Color ButtonColor { get; set; } = Color.White;
        public Color TextColor { get; set; } = Color.White;
        public Color TextGradientColor { get; set; } = Color.Transparent;
        public Color TextOutlineColor { get; set; } = Color.Transparent;
        public Vector2 DropShadowOffset { get; set; } = Vector2.Zero;

        public Color HoverColor { get; set; } = new Color(208, 208, 208);

        public Color FlashColor { get; set; } = new Color(172, 172, 172);

        public Animator2d Icons { get; set; } = new Animator2d();

        /// <summary>
        /// Optional alternate labels per slot; the index array picks the entry shown and the colour
        /// array, when set, replaces TextColor for it.
        /// </summary>
        private List<LocID>[] _buttonSecondaryLocIDs;
        private int[] _buttonSecondaryLocIDIndices;
        private Color?[] _buttonSecondaryColor;
        private string[] _buttonSecondaryCachedText;

        public TextCase TextCase { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Loads default text styling from EngineSettings, allocates the per-slot arrays and gives
        /// every slot a cleared LocID and an AnimationID bound to the Icons animator present now,
        /// so an unset slot has empty text and no icon.
        /// </summary>
        public ButtonDisplay(Vector2 origin)
        {
            Origin = origin;

            TextCase = EngineSettings.Singleton.ButtonDisplayTextCase;

            TextColor = EngineSettings.Singleton.ButtonDisplayTextColor.GetColor();
            TextOutlineColor = EngineSettings.Singleton.ButtonDisplayOutlineColor.GetColor();
            TextGradientColor = EngineSettings.Singleton.ButtonDisplayTextGradientColor.GetColor();
            DropShadowColor = EngineSettings.Singleton.ButtonDisplayDropShadowColor.GetColor();

            _heldButtonTimer = new float[DEFAULT_MENU_BUTTONS_ORDER.Length];
            _buttonLocID = new LocID[28];
            _buttonCachedText = new string[28];
            _buttonSecondaryCachedText = new string[28];
            _buttonOverrideText = new string[28];
            _iconID = new AnimationID[28];

            _buttonSecondaryLocIDs = new List<LocID>[28];
            _buttonSecondaryLocIDIndices = new int[28];
            _buttonSecondaryColor = new Color?[28];

            for (int i = 0; i < 28; i++)
            {
                _buttonLocID[i] = new LocID();
                _buttonLocID[i].Clear();

                _iconID[i] = new AnimationID();
                _iconID[i].Source = Icons;
            }
        }

        public Color DropShadowColor { get; set; }

        #endregion

        #region Properties

        

        private MenuController _controller;
        /// <summary>
        /// The setter marks the layout dirty only when a different controller is assigned. Tick
        /// tests held actions against this controller, while layout, drawing and action mapping
        /// read the renderer's ButtonRender controller.
        /// </summary>
        public MenuController CurrentController
        {
            get
            {
                return _controller;
            }
            set
            {
                if (_controller != value)
                {
                    _layoutDirty = true;
                    _controller = value;
                }
            }
        }
        public NinePatchControl Background { get; set; }

        public Point BackgroundPositionOffset { get; set; }
        public Point BackgroundSizeOffset { get; set; }

        public float RenderPriority { get; set; }

        private MenuButtons _activeButtons;

        /// <summary>
        /// A button is shown only when its flag is set here and it also appears in
        /// MenuButtonsOrder.
        /// </summary>
        public MenuButtons ActiveButtons
        {
            get
            {
                return _activeButtons;
            }
            set
            {
                _activeButtons = value;
                _layoutDirty = true;
            }
        }

        /// <summary>
        /// Buttons whose held-progress bar is drawn; Tick updates the timers for every active
        /// button regardless.
        /// </summary>
        public MenuButtons HeldActionButtons { get; set; }

        public FontID Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
                _layoutDirty = true;
            }
        }

        public bool IsVertical
        {
            get
            {
                return _isVertical;
            }
            set
            {
                _isVertical = value;
                _layoutDirty = true;
            }
        }

        private MenuButtons[] _overrideMenuButtonsOrder;

        public MenuButtons[] OverrideMenuButtonOrder
        {
            get
            {
                return _overrideMenuButtonsOrder;
            }
            set
            {
                _overrideMenuButtonsOrder = value;
                _layoutDirty = true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The font is changed by writing Font.ID on the existing FontID, so the Font setter does
        /// not run and this call does not mark the layout dirty.
        /// </summary>
        public void SetupStyle(ButtonDisplayStyle style)
        {
            Font.ID = style.Font.ID;
            TextColor = style.TextColor;
            TextOutlineColor = style.OutlineColor;
            TextGradientColor = style.GradientColor;
            DropShadowColor = style.DropShadowColor;
            DropShadowOffset = style.DropShadowOffset;
            TextCase = style.Case;
        }

        /// <summary>
        /// Set by Tick to the button released under the left mouse this frame, or None; it is reset
        /// only when Tick gets past its mouse-availability checks.
        /// </summary>
        public MenuButtons JustClickedButton { get; private set; }

        StringBuilder _stringBuilder = new StringBuilder();

        /// <summary>
        /// Reused buffer that GetDefaultButtonsForAction fills with the bound buttons, so no new
        /// list is built for each button measured or drawn.
        /// </summary>
        List<int> _tempButtonList = new List<int>();

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a slot index (the bit position of a MenuButtons flag) to the controller's matching
        /// input action. A null controller, slot 4 and any slot outside 0 to 9 give an empty
        /// InputActionID.
        /// </summary>
        private InputActionID GetActionIDFromMenuButtonIndex(MenuController controller, int index)
        {
            if (controller == null)
            {
                return new InputActionID();
            }

            switch (index)
            {
                case 0:
                    return controller.MenuAccept;
                case 1:
                    return controller.MenuActionX;
                case 2:
                    return controller.MenuActionY;
                case 3:
                    return controller.MenuBack;
                case 4:
                    return new InputActionID();
                case 5:
                    return controller.MenuCancel;
                case 6:
                    return controller.MenuActionLB;
                case 7:
                    return controller.MenuActionRB;
                case 8:
                    return controller.MenuPause;
                case 9:
                    return controller.MenuStart;
            }

            return new InputActionID();
        }

        #endregion

        #region Properties

        public bool Centered { get; set; }
        public bool HideAccept { get; set; }
        public bool HideCancel { get; set; }

        /// <summary>
        /// Counts right shifts until the value reaches zero and returns that count minus one; for 8
        /// (binary 1000) the loop runs four times and returns 3, and for 0 it returns -1. The
        /// result is the slot index used by all per-slot arrays.
        /// </summary>
        public int FindMostSignificantBit(int value)
        {
            int bits = 0;
            while (value != 0)
            {
                bits += 1;
                value >>= 1;
            }
            return bits - 1;
        }

        /// <summary>
        /// Each Set method stores into the slot of the flag's highest set bit and marks the layout
        /// dirty, so passing a combination of flags affects only the highest one.
        /// </summary>
        public void SetLocID(MenuButtons button, LocID locID)
        {
            _buttonLocID[FindMostSignificantBit((int)button)] = locID;
            _layoutDirty = true;
        }

        public void SetOverrideText(MenuButtons button, string text)
        {
            _buttonOverrideText[FindMostSignificantBit((int)button)] = text;
            _layoutDirty = true;
        }

        public void SetIcon(MenuButtons button, string iconAnim)
        {
            _iconID[FindMostSignificantBit((int)button)].ID = iconAnim;
            _layoutDirty = true;
        }

        public void SetSecondaryLocIDs(MenuButtons button, IEnumerable<LocID> locIDs)
        {
            var index = FindMostSignificantBit((int)button);
            // The sequence is copied into a new list, so later changes to the caller's collection
            // are not seen here.
            _buttonSecondaryLocIDs[index] = new List<LocID>(locIDs);
            _layoutDirty = true;
        }

        public void SetSecondaryLocIDIndex(MenuButtons button, int index, Color? color=null)
        {
            var buttonIndex = FindMostSignificantBit((int)button);
            // RefreshLayout reads the slot's list at this index whenever the slot has a list; a
            // null colour falls back to TextColor when drawn.
            _buttonSecondaryLocIDIndices[buttonIndex] = index;
            _buttonSecondaryColor[buttonIndex] = color;
            _layoutDirty = true;
        }

        /// <summary>
        /// Rebuilds cached label text and recomputes the start position and size from the font,
        /// icons and bound controller buttons. Horizontally, each button's width moves the start
        /// left of Origin so the row ends at Origin; vertically, each row's height moves the start
        /// up and the widest row moves it left.
        /// </summary>
        public void RefreshLayout()
        {
            Renderer renderer = Renderer.Singleton;
            EngineSettings engSettings = EngineSettings.Singleton;

            _startPos = Origin;

            // check to see if buttons have actually been rendered, otherwise we don't need to worry about sizing as they're blank
            if (renderer.ButtonRender.CurrentController == null)
            {
                // The layout stays dirty so it is retried once the renderer has a controller;
                // cached text is not built until then.
                _layoutDirty = true;
                return;
            }

            _size = Vector2.Zero;
            int maxWidth = 0;
            // True when any bound button combo measures zero width, which keeps the layout dirty
            // so it is measured again on the next Render or Tick.
            bool maybeHasEmptyButtons = false;

            for (int j = 0; j < MenuButtonsOrder.Length; j++)
            {
                MenuButtons b = MenuButtonsOrder[j];
                if (b == MenuButtons.Accept && HideAccept)
                {
                    continue;
                }
                if (b == MenuButtons.Cancel && HideCancel)
                {
                    continue;
                }

                int bIndex = FindMostSignificantBit((int)b);
                Vector2 stringSize = Vector2.Zero;
                if ((_activeButtons & b) != 0)
                {
                    _stringBuilder.Clear();
                    // A slot with an icon gets no label text; the icon's width is added to its
                    // size below instead.
                    if (_iconID[bIndex].IsEmpty)
                    {
                        _stringBuilder.Append(_buttonOverrideText[bIndex] != null ? _buttonOverrideText[bIndex] : _buttonLocID[bIndex].GetString());
                    }
                    switch (this.TextCase)
                    {
                        case TextCase.Lowercase:
                            GameFont.TransformToLowerPreserveSpecialCode(_stringBuilder);
                            break;
                        case TextCase.Uppercase:
                            GameFont.TransformToUpperPreserveSpecialCode(_stringBuilder);
                            break;
                    }

                    _buttonCachedText[bIndex] = _stringBuilder.ToString();

                    // Secondary text is cached only for slots that have a list, so the entry for
                    // any other slot stays null and Render draws nothing for it.
                    if (_buttonSecondaryLocIDs[bIndex] != null)
                    {
                        var index = _buttonSecondaryLocIDIndices[bIndex];
                        _buttonSecondaryCachedText[bIndex] = _buttonSecondaryLocIDs[bIndex][index].GetString();
                    }

                    stringSize = renderer.MeasureString(_font.GetFontIndex(),
                        _buttonCachedText[bIndex]);

                    IFontInfo fInfo = renderer.FontManager.GetFontInfo(_font.GetFontIndex());

                    // Height comes from the font's baseline height rather than the measured
                    // string, so rows get the same height whatever characters they contain.
                    stringSize.Y = fInfo.HeightFromBaseLine;

                    if (!_iconID[bIndex].IsEmpty)
                    {
                        if (Icons.AnimationData != null)
                        {
                            // Only the first frame of the icon animation is used for sizing,
                            // matching Render's advance.
                            Animator2dData.Animation anim = Icons.AnimationData.Animations[_iconID[bIndex].GetAnimID()];
                            stringSize.X += anim.Frames[0].Rect.Width;
                            stringSize.Y = Math.Max(stringSize.Y, anim.Frames[0].Rect.Height);
                        }
                    }

                    MenuController currController = renderer.ButtonRender.CurrentController;

                    GamePadButtonType buttonType;
                    BaseController.GetDefaultButtonsForAction(currController, GetActionIDFromMenuButtonIndex(currController, bIndex), out buttonType, _tempButtonList);
                    var buttonsComboSize = renderer.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, _font.GetFontIndex());

                    if (buttonsComboSize.X == 0)
                    {
                        maybeHasEmptyButtons = true;
                    }

                    // Zeroing the combo height lets text and icon height alone decide row height.
                    if (engSettings.ButtonDisplayIgnoreButtonSize)
                    {
                        buttonsComboSize.Y = 0;
                    }

                    // Each term is truncated to an int. For example, text 40, button offset 6,
                    // text offset 4 and combo 20 give a width of 70, and two such buttons with
                    // Origin.X 300 move _startPos.X to 160 before the adjustment below.
                    int width = (int)stringSize.X + (int)engSettings.ButtonDisplayButtonOffset.X + (int)engSettings.ButtonDisplayTextOffset.X +
                                (int)buttonsComboSize.X;

                    if (IsVertical == false)
                    {
                        _startPos.X -= width;
                    }
                    else
                    {
                        // In vertical mode each row moves the start up by the taller of combo and
                        // text plus the text offset's Y.
                        _startPos.Y -= Math.Max(buttonsComboSize.Y, stringSize.Y) +
                                       engSettings.ButtonDisplayTextOffset.Y;
                        maxWidth = Math.Max(maxWidth, width);
                    }

                    if (IsVertical)
                    {
                        _size.Y += Math.Max(buttonsComboSize.Y, stringSize.Y) + engSettings.ButtonDisplayTextOffset.Y;
                    }
                    else
                    {
                        _size.Y = Math.Max(_size.Y, Math.Max(buttonsComboSize.Y, stringSize.Y));
                    }
                }
            }

            // Moves the start left by the widest row so every row's right edge stays within
            // Origin.X.
            if (IsVertical)
            {
                _startPos.X -= maxWidth;
                _size.X = maxWidth;
            }

            // Adds back one button-plus-text offset; continuing the example, offsets 6 and 4 move
            // 160 to 170, and _size.X then becomes 300 - 170 = 130.
            _startPos.X += engSettings.ButtonDisplayButtonOffset.X + engSettings.ButtonDisplayTextOffset.X;

            

            if (IsVertical == false)
            {
                _size.X = Origin.X - _startPos.X;
            }

            // Centring replaces only the coordinate along the stacking direction, using the game
            // resolution and truncating to a whole pixel.
            if (Centered)
            {
                if (IsVertical)
                {
                    _startPos.Y = (int)((EngineSettings.Singleton.GameResolution.Y - Size.Y) * 0.5f);
                }
                else
                {
                    _startPos.X = (int) ((EngineSettings.Singleton.GameResolution.X - Size.X) * 0.5f);
                }
            }

            if (Background != null)
            {
                // The background's top is Size.Y above StartPos because StartPos marks the bottom
                // of the display; the margins expand it outward on each side.
                Background.Position2D = StartPos - new Vector2(Background.MarginLeft, Background.MarginTop+Size.Y) + BackgroundPositionOffset.ToVector2();

                Background.Size = new Rectangle(0, 0, (int)(Size.X + Background.MarginLeft + Background.MarginRight) + BackgroundSizeOffset.X, (int)(Size.Y + Background.MarginTop + Background.MarginBottom) + BackgroundSizeOffset.Y);
                // Hidden when no active button contributed any height.
                Background.Visible = Size.Y > 0;
            }

            if (maybeHasEmptyButtons)
            {
                _layoutDirty = true;
            }
            else 
            {
                _layoutDirty = false;
            }
        }

        /// <summary>
        /// Draws the background and then every active, unhidden button in MenuButtonsOrder, moving
        /// a pen position from _startPos with the spacing RefreshLayout measured. For each button
        /// it draws the bound combo, an optional held-progress bar, the icon or a text gap, a drop
        /// shadow, the label and any secondary text.
        /// </summary>
        public void Render()
        {
            Renderer engine = Renderer.Singleton;
            if (_layoutDirty)
            {
                RefreshLayout();
            }

            if (Background != null)
            {
                Background.Render();
            }

            EngineSettings engSettings = EngineSettings.Singleton;

            Vector2 pos = _startPos;
            Vector2 dropShadowOff = Vector2.Zero;
            Vector2 buttonOff = Vector2.Zero;
            // Horizontal rows shift text down by the text offset's Y and icons by the icon
            // offset's Y; vertical layouts add no such shift.
            if (IsVertical == false)
            {
                dropShadowOff.Y = engSettings.ButtonDisplayTextOffset.Y;
                buttonOff.Y = engSettings.ButtonDisplayIconOffset.Y;
            }

            for (int j = 0; j < MenuButtonsOrder.Length; j++)
            {
                MenuButtons b = MenuButtonsOrder[j];
                if (b == MenuButtons.Accept && HideAccept)
                {
                    continue;
                }
                if (b == MenuButtons.Cancel && HideCancel)
                {
                    continue;
                }

                var mostSigBit = FindMostSignificantBit((int) b);

                if ((_activeButtons & b) == 0)
                {
                    continue;
                }

                MenuController currController = engine.ButtonRender.CurrentController;

                string buttonString = _buttonCachedText[mostSigBit];

                var secondaryButtonString = _buttonSecondaryCachedText[mostSigBit];

                Vector2 stringSize =
                  engine.MeasureString(_font.GetFontIndex(), buttonString);

                GamePadButtonType buttonType;
                // Falls back to MenuController.DefaultController when the renderer has no
                // controller, so prompts can still be drawn before a controller is known.
                BaseController.GetDefaultButtonsForAction(currController == null ?  MenuController.DefaultController : currController, GetActionIDFromMenuButtonIndex(currController ?? MenuController.DefaultController, mostSigBit), out buttonType, _tempButtonList);
                var buttonsComboSize = engine.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, _font.GetFontIndex());

                // With vertical centring, the combo moves down by a quarter of its own height plus
                // the configured offset; a 16-pixel combo with offset 2 moves down 6 pixels.
                Vector2 buttonComboOffset = engSettings.ButtonDisplayButtonVerticalCenter
                    ? new Vector2(0, (int) (buttonsComboSize.Y / 4) + engSettings.ButtonDisplayButtonOffset.Y)
                    : new Vector2(0, (engSettings.ButtonDisplayButtonOffset.Y));

                // Hover replaces the base colour, and a flash still running on the same slot
                // replaces both.
                Color buttonColor = j == _hoverButtonIndex ? HoverColor : ButtonColor;

                if (j == _flashButtonIndex)
                {
	                if (_flashButtonTimer > 0.0f)
	                {
	                    buttonColor = FlashColor;
	                }
                }

                engine.ButtonRender.RenderButtonCombo(buttonType, _tempButtonList, _font.GetFontIndex(), pos + buttonComboOffset, Renderer.Alignment.Left, buttonColor, RenderPriority, true);

                Color renderTextColor = j == _hoverButtonIndex ? HoverColor : TextColor;

                if (j == _flashButtonIndex)
                {
	                if (_flashButtonTimer > 0.0f)
	                {
	                    renderTextColor = FlashColor;
	                }
                }

                if ((HeldActionButtons & b) != 0)
                {
                    if (_heldButtonTimer[j] > 0.0f)
                    {
                        // For example, timer 0.5 over duration 1 gives 0.5: a black 5-pixel-high
                        // bar is drawn 3 pixels above the combo, shrunk by one pixel on each side,
                        // and filled grey across half of the inner width.
                        float portion = _heldButtonTimer[j]/HELD_ACTION_DURATION;
                        Rectangle heldBar = new Rectangle((int)(pos.X+buttonComboOffset.X), (int)(pos.Y+buttonComboOffset.Y-3), (int)buttonsComboSize.X, 5);
                        // Keeps the bar on screen when the combo sits at the bottom edge.
                        if (heldBar.Bottom > EngineSettings.Singleton.GameResolution.Y)
                        {
                            heldBar = heldBar.WithY((int)(EngineSettings.Singleton.GameResolution.Y-heldBar.Height));
                        }
                        engine.DrawBox(heldBar, Color.Black, 0);
                        heldBar.Inflate(-1, -1);
                        heldBar = heldBar.WithWidth((int) (heldBar.Width*portion));
                        engine.DrawBox(heldBar, Color.Gray, 0);
                    }
                }

                // With an icon, the icon is placed right after the combo and the label starts
                // after the icon's first-frame width; otherwise the text offset separates combo
                // and label.
                if (_iconID[mostSigBit].IsEmpty == false && Icons.AnimationData != null)
                {
                    pos.X += buttonsComboSize.X + engSettings.ButtonDisplayIconOffset.X;

                    var anim = Icons.AnimationData.Animations[_iconID[mostSigBit].GetAnimID()];
                    Icons.Render(pos + buttonOff, RenderPriority, _iconID[mostSigBit].GetAnimID(), 0);

                    pos.X += anim.Frames[0].Rect.Width;
                }
                else
                {
                    pos.X += buttonsComboSize.X + engSettings.ButtonDisplayTextOffset.X;
                }


                // The label's shadow is drawn only when its colour is visible and the offset is
                // non-zero, so it never sits exactly under the text.
                if (DropShadowColor.A > 0)
                {
                    if (DropShadowOffset.X != 0 || DropShadowOffset.Y != 0)
                    {
                        engine.DrawText(_font.GetFontIndex(),
                            pos + DropShadowOffset + dropShadowOff,
                            buttonString,
                            DropShadowColor,
                            TextOutlineColor,
                            Color.Transparent,
                            1f,
                            RenderPriority);
                    }
                }

                engine.DrawText(_font.GetFontIndex(),
                    pos + dropShadowOff, 
                    buttonString,
                    renderTextColor,
                    TextOutlineColor,
                    TextGradientColor,
                    1f,
                    RenderPriority);

                if (IsVertical == false)
                {
                    pos.X += stringSize.X;
                }

                // Secondary text follows the label and is drawn with a fixed one-pixel-down shadow
                // in DropShadowColor, without outline or gradient.
                if (secondaryButtonString != null)
                {
                    var secondaryStringSize = engine.MeasureString(_font.GetFontIndex(), secondaryButtonString);

                    Color finalColor = _buttonSecondaryColor[mostSigBit].HasValue
                        ? _buttonSecondaryColor[mostSigBit].Value
                        : TextColor;

                    // Draw drop shadow
                    engine.DrawText(_font.GetFontIndex(),
                        pos + Vector2.UnitY + dropShadowOff,
                        secondaryButtonString,
                        DropShadowColor,
                        Color.Transparent,
                        Color.Transparent,
                        1f,
                        RenderPriority);

                    engine.DrawText(_font.GetFontIndex(),
                        pos + dropShadowOff,
                        secondaryButtonString,
                        finalColor,
                        Color.Transparent,
                        Color.Transparent,
                        1f,
                        RenderPriority);

                    pos.X += secondaryStringSize.X;

                    if (IsVertical)
                    {
                        // A taller secondary string enlarges this row's step in vertical mode.
                        stringSize.Y = Math.Max(stringSize.Y, secondaryStringSize.Y);
                    }
                }

                if (IsVertical == false)
                {
                    pos.X += engSettings.ButtonDisplayButtonOffset.X;
                }
                else
                {
                    // Vertical mode returns to the left edge and steps down by the row height,
                    // matching RefreshLayout's per-row height.
                    pos.X = _startPos.X;
                    pos.Y += Math.Max(buttonsComboSize.Y, stringSize.Y) + engSettings.ButtonDisplayTextOffset.Y;
                }
            }
        }

        /// <summary>
        /// Updates held-action timers for every slot of MenuButtonsOrder. Then, when a mouse may
        /// drive menus, it repeats Render's positioning to find the hovered button and reports a
        /// left-button release as JustClickedButton.
        /// </summary>
        public void Tick(float deltaTime)
        {
            Renderer engine = Renderer.Singleton;
            for (int i = 0; i < MenuButtonsOrder.Length; i++)
            {
                MenuButtons menuButton = MenuButtonsOrder[i];
                if ((ActiveButtons & menuButton) != 0)
                {
                    MenuController currController = engine.ButtonRender.CurrentController;
                    var bIndex = FindMostSignificantBit((int) menuButton);

                    // Check button
                    var actionID = GetActionIDFromMenuButtonIndex(currController, bIndex);
                    // A timer grows by deltaTime while the action stays triggered on
                    // CurrentController, capped at HELD_ACTION_DURATION. It drops to zero once the
                    // action is no longer triggered or the button becomes inactive.
                    if (CurrentController != null && CurrentController.IsTriggered(actionID))
                    {
                        _heldButtonTimer[i] = Math.Min(_heldButtonTimer[i] + deltaTime, HELD_ACTION_DURATION);
                    }
                    else
                    {
                        _heldButtonTimer[i] = 0;
                    }
                }
                else
                {
                    _heldButtonTimer[i] = 0;
                }
            }

            // Hover and click handling stop here when there is no mouse, no renderer controller,
            // or menus do not allow the mouse.
            if (engine.HasNoMouse || engine.ButtonRender.CurrentController == null || EngineSettings.Singleton.MenuAllowMouse == false)
            {
                return;
            }

            if (_layoutDirty)
            {
                RefreshLayout();
            }

            EngineSettings engSettings = EngineSettings.Singleton;

            JustClickedButton = MenuButtons.None;

            // Counts down on each Tick after a click and may go negative, which Render treats as
            // no flash.
            _flashButtonTimer -= deltaTime;

            _hoverButtonIndex = -1;
            Vector2 mousePos = InputManagerBase.Singleton.GetMousePosition();

            Vector2 pos = _startPos;

            for (int j = 0; j < MenuButtonsOrder.Length; j++)
            {
                MenuButtons b = MenuButtonsOrder[j];
                if (b == MenuButtons.Accept && HideAccept)
                {
                    continue;
                }
                if (b == MenuButtons.Cancel && HideCancel)
                {
                    continue;
                }

                var mostSigBit = FindMostSignificantBit((int)b);

                if ((_activeButtons & b) == 0)
                {
                    continue;
                }

                string buttonString = _buttonCachedText[mostSigBit];

                MenuController currController = engine.ButtonRender.CurrentController;

                Vector2 stringSize =
                        engine.MeasureString(_font.GetFontIndex(), buttonString);

                var inputActionID = GetActionIDFromMenuButtonIndex(currController, mostSigBit);

                GamePadButtonType buttonType;
                BaseController.GetDefaultButtonsForAction(currController == null ? MenuController.DefaultController : currController, inputActionID, out buttonType, _tempButtonList);
                var buttonsComboSize = engine.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, _font.GetFontIndex());

                Vector2 buttonComboOffset = engSettings.ButtonDisplayButtonVerticalCenter
                    ? new Vector2(0, buttonsComboSize.Y / 4.0f  + engSettings.ButtonDisplayButtonOffset.Y)
                    : new Vector2(0, engSettings.ButtonDisplayButtonOffset.Y);

                // Hit boxes extend upward from the pen position; the combo box and the label box
                // are tested separately, and either one sets the hover index.
                if (SyrirenMath.Contains(new Rectangle(0, (int)-buttonsComboSize.Y, (int)buttonsComboSize.X, (int)buttonsComboSize.Y).OffsetExt(pos + buttonComboOffset), mousePos))
                {
                    _hoverButtonIndex = j;
                }

                pos.X += buttonsComboSize.X + engSettings.ButtonDisplayTextOffset.X;

                if (SyrirenMath.Contains(new Rectangle(-1, (int)-stringSize.Y, (int)stringSize.X, (int)stringSize.Y).OffsetExt(pos), mousePos))
                {
                    _hoverButtonIndex = j;
                }

                if (IsVertical)
                {
                    pos.X = _startPos.X;
                    pos.Y += Math.Max(buttonsComboSize.Y, stringSize.Y) + engSettings.ButtonDisplayTextOffset.Y;
                }
                else
                {
                    pos.X += engSettings.ButtonDisplayButtonOffset.X + stringSize.X;
                }
            }

            if (_hoverButtonIndex >= 0 && InputManagerBase.Singleton.IsMouseButtonJustReleased(SyrirenMouseButton.Left))
            {
                if (_hoverButtonIndex < MenuButtonsOrder.Length)
                {
                    JustClickedButton = MenuButtonsOrder[_hoverButtonIndex];
                }
                _flashButtonIndex = _hoverButtonIndex;
                // The clicked button shows the flash colour for 0.08 seconds.
                _flashButtonTimer = 0.08f;
            }
        }

        #endregion

        #region Nested type: ButtonDisplayStyle

        /// <summary>
        /// A set of text styling that SetupStyle copies onto a display; the defaults give white
        /// text with a black outline and a black shadow.
        /// </summary>
        public class ButtonDisplayStyle
        {
            public FontID Font { get; set; } = new FontID();

            public Color TextColor { get; set; } = Color.White;
            public Color OutlineColor { get; set; } = Color.Black;
            public Color GradientColor { get; set; } = Color.Transparent;
            public Color DropShadowColor { get; set; } = Color.Black;
            public Vector2 DropShadowOffset { get; set; } = Vector2.Zero;
            public TextCase Case { get; set; }
        }

        #endregion
    }

    #endregion
}
