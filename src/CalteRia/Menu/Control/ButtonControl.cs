/*
 * Draws a menu entry made of the controller button glyphs bound to a menu action, followed by a
 * line of text, and records the rectangle those cover for selection. The shown text comes from an
 * override string or a localised ID, is case-converted and cached in DisplayText, and the cache is
 * cleared when the override or the language changes. Render first calls GetWidth to align the
 * whole entry, then places the button combo at the aligned start and the text just after it. It
 * draws an optional drop shadow, then the text, then the buttons, and finally stores the union of
 * text and button bounds for GetSelectionZone.
 */
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using CalteRia.Graphics;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Types;
using System.Collections.Generic;
using System.ComponentModel;
using static CalteRia.Graphics.Renderer;

namespace CalteRia.Menu.Control
{
	public class ButtonControl : MenuObject
	{
		/// <summary>
		/// When true and no controller has been assigned, Controller reports the button renderer's
		/// current controller instead of null.
		/// </summary>
		public bool ReturnCurrentControlWhenControllerNotSet { get; set; } = true;

		/// <summary>
		/// Pixel gap GetWidth adds after the button combo; Render advances the text only by the
		/// combo's measured width.
		/// </summary>
		public const int BUTTON_TEXT_OFFSET = 2;

		/// <summary>
		/// Unset outline, shadow outline and gradient colours resolve to transparent, so a plain
		/// button draws with no outline or gradient unless these are configured.
		/// </summary>
		public ButtonControl()
		{
			DropShadowOutlineColor.ColorWhenEmpty = Color.Transparent;
			OutlineColor.ColorWhenEmpty = Color.Transparent;
			TextGradientColor.ColorWhenEmpty = Color.Transparent;
		}


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Button to display.")]
		public MenuAction Action { get; set; }


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Affects rendering of text")]
		public TextCase Case { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Text")]
		[Description("How big to offset lines.")]
		public int LineBreakSize { get; set; }


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Draw text with this font.")]
		public FontID TextFont { get; set; } = new FontID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Offset of drop shadow. (0,0 to have none")]
		public Vector2 DropShadowOffset { get; set; } = new Vector2(0, 0);


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Color of the inner portion of the drop shadow.")]
		public OptionalColorID DropShadowColor { get; set; } = new OptionalColorID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Color of the outline portion of the drop shadow.")]
		public OptionalColorID DropShadowOutlineColor { get; set; } = new OptionalColorID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Outline color.")]
		public OptionalColorID OutlineColor { get; set; } = new OptionalColorID();

		

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text color.")]
		public OptionalColorID TextColor { get; set; } = new OptionalColorID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text gradient color.")]
		public OptionalColorID TextGradientColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text to draw.")]
		public LocID Text { get; set; } = new LocID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Alignement of text.")]
		public Alignment Alignement { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overriding text. If not empty, will be used instead of localized Text.")]
		public string OverrideString
		{
			get => _overrideString; 
			set
			{
				// Only a real change clears the cache, so setting the same string again keeps the
				// converted text.
				if(_overrideString != value)
				{
					_displayTextCache = "";
					_overrideString = value;
				}
			}
		}

		private string _overrideString = "";

		/// <summary>
		/// Get the right controller, force Default controller if no controller is there.
		/// </summary>
		public override MenuController Controller
		{
			get
			{
				// A non-null base controller always wins; if it is null and the flag is false,
				// null is returned and callers fall back to MenuController.DefaultController.
				return base.Controller == null && ReturnCurrentControlWhenControllerNotSet ? Renderer.Singleton.ButtonRender.CurrentController : base.Controller;
			}
			set
			{
				base.Controller = value;
			}
		}


		/// <summary>
		/// Scratch list that GetDefaultButtonsForAction refills on each call; GetWidth and Render
		/// share it, so its contents only hold for the call that just filled it.
		/// </summary>
		List<int> _tempButtonList = new List<int>();

		/// <summary>
		/// Gets the text which will be displayed, without case manipulation.
		/// </summary>
		public string RawDisplayText
		{
			get
			{
				// An empty override counts as unset, so the localised text is used.
				return string.IsNullOrEmpty(OverrideString) ? Text.GetString() : OverrideString;
			}
		}


		/// <summary>
		/// Gets the text which will be displayed.
		/// </summary>
		public string DisplayText
		{
			get
			{
				// Will it change ?
				if (!string.IsNullOrEmpty(_displayTextCache) && (_cacheId == Text.Index && _cacheCase == Case))
				{
					// The cache is keyed on the localised ID index and the case; an empty cached
					// string never hits, so empty text is rebuilt on every read.
					return _displayTextCache;
				}

				_displayTextCache = RawDisplayText;
				if (_displayTextCache == null)
				{
					// A null raw text is stored in the cache, so the next read rebuilds it.
					return null;
				}

				// Any case other than Lowercase or Uppercase keeps the raw text unchanged.
				switch(Case)
				{
					case TextCase.Lowercase:
						_displayTextCache = GameFont.ToLowerPreserveSpecialCode(_displayTextCache);
						break;
					case TextCase.Uppercase:
						_displayTextCache = GameFont.ToUpperPreserveSpecialCode(_displayTextCache);
						break;
				}
				_cacheCase = Case;
				_cacheId = Text.Index;
				return _displayTextCache;
			}
		}

		public override void OnLanguageChanged()
		{
			base.OnLanguageChanged();
			// The same ID can map to a different string in the new language, so the cache is
			// cleared.
			_displayTextCache = "";
		}
		public override void Render()
		{
			base.Render();

			// Cache render 
			Renderer render = Renderer.Singleton;
			// Zero means keep the renderer's current line break size; the value is shared renderer
			// state and is reset at the end of Render.
			if (LineBreakSize != 0)
			{
				render.LineBreakSize = LineBreakSize;
			}

			// Full width of button combo plus text, used only to shift the start point for right
			// or centred alignment.
			float start = GetWidth();
			Vector2 position = Position2D;

			EngineSettings engine = EngineSettings.Singleton;
			Vector2 textOffset = engine.ButtonDisplayTextOffset;

			switch(Alignement)
			{
				case Alignment.Right:
					position.X -= start;
					break;
				case Alignment.Centered:
					// The width is truncated before the integer division, e.g. 101.6 becomes 101,
					// and 101 / 2 shifts the start left by 50.
					position.X -= (int)start / 2;
					break;
			}

			// Draw button
			MenuController controller = Controller ?? MenuController.DefaultController;
			MenuController inputController = Controller ?? MenuController.DefaultController;

			InputActionID actionID = inputController.GetActionIDFromMenuAction(Action);
			// Fills buttons and _tempButtonList with the inputs bound to this action, which the
			// measure and render calls below read.
			BaseController.GetDefaultButtonsForAction(controller, actionID, out Microsoft.Xna.Framework.Input.GamePadButtonType buttons, _tempButtonList);

			Vector2 buttonSize = render.ButtonRender.MeasureButtonCombo(buttons, _tempButtonList, TextFont.GetFontIndex()); ;
			// The combo is drawn at the aligned start, and the text begins right after the combo's
			// width.
			Vector2 buttonPosition = position;
			position.X += buttonSize.X;

			// Draw text
			Vector2 textSize = Vector2.Zero;
			string displayText = DisplayText;
			textSize = render.MeasureString(TextFont.GetFontIndex(), displayText);

			// Draw drop shadow
			if(DropShadowOffset != Vector2.Zero)
			{
				// Allow drop shadow, we don't want different color per char (because of locale).
				System.Nullable<Microsoft.Xna.Framework.Color> oldOverride = render.ForcedTextColor;
				// Clearing the forced colour and turning off icon rendering makes the shadow a
				// single colour; both values are put back straight after the shadow draw.
				render.ForcedTextColor = null;

				bool oldIconRendering = GameFont.DisableIconRendering;
				GameFont.DisableIconRendering = true;

				render.DrawTextAligned(TextFont.GetFontIndex(), position + DropShadowOffset + textOffset, displayText, DropShadowColor.GetColor(), DropShadowOutlineColor.GetColor(), Alignment.Left, 1, GetRenderPriority());
				render.ForcedTextColor = oldOverride;

				GameFont.DisableIconRendering = oldIconRendering;
			}

			// Drawn after the shadow at the same priority, offset only by the engine's text
			// offset.
			render.DrawTextAligned(TextFont.GetFontIndex(), position + textOffset, displayText, TextColor.GetColor(), OutlineColor.GetColor(), TextGradientColor.GetColor(), Alignment.Left, 1, GetRenderPriority());

			// With vertical centring, a quarter of the combo height is added to the configured Y
			// offset, e.g. a 32 pixel tall combo gives 8 plus ButtonDisplayButtonOffset.Y.
			Vector2 buttonRenderOffset = engine.ButtonDisplayButtonVerticalCenter ? new Vector2(0, (int)(buttonSize.Y / 4.0f) + engine.ButtonDisplayButtonOffset.Y) : new Vector2(0, engine.ButtonDisplayButtonOffset.Y);
			var buttonTextCombo = render.ButtonRender.RenderButtonCombo(buttons, _tempButtonList, TextFont.GetFontIndex(), buttonPosition + buttonRenderOffset, Alignment.Left, TextColor.GetColor(), GetRenderPriority());

			// Calculate zone to avoid recalculating.
			if (textSize.Y > 0)
			{
				_selectionRect.X = (int)position.X;
				// The text rectangle runs upward from position.Y by the measured text height.
				_selectionRect.Y = (int)((position.Y) - textSize.Y);
				_selectionRect.Width = (int)textSize.X;
				_selectionRect.Height = (int)textSize.Y;

				// Union the combo zone as it's buggy
				_selectionRect = Microsoft.Xna.Framework.Rectangle.Union(_selectionRect, buttonTextCombo);
			} else
			{
				// With no measured text height, only the button combo area is selectable.
				_selectionRect = (buttonTextCombo);
			}

			// Restore line break
			if (LineBreakSize != 0)
			{
				// Reset to int.MaxValue rather than to the value held before this render.
				render.LineBreakSize = int.MaxValue;
			}
		}

		public float GetWidth()
		{
			float start = 0;
			// Empty text adds nothing, and the combo width plus BUTTON_TEXT_OFFSET is still
			// returned.
			if(DisplayText.Length> 0)
			{
				start = Renderer.Singleton.MeasureString(TextFont.GetFontIndex(), DisplayText).X;
			}


			// Resolves the controller and action the same way Render does, so the measured width
			// matches what is drawn.
			MenuController controller = Controller ?? MenuController.DefaultController;
			MenuController inputController = Controller ?? MenuController.DefaultController;

			InputActionID actionID = inputController.GetActionIDFromMenuAction(Action);
			BaseController.GetDefaultButtonsForAction(controller, actionID, out Microsoft.Xna.Framework.Input.GamePadButtonType buttons, _tempButtonList);

			start += Renderer.Singleton.ButtonRender.MeasureButtonCombo(buttons, _tempButtonList, TextFont.GetFontIndex()).X + ButtonControl.BUTTON_TEXT_OFFSET;
			return start;
		}
		
		public override Microsoft.Xna.Framework.Rectangle GetSelectionZone()
		{
			// Holds the bounds from the last Render; it stays an empty rectangle until the first
			// render.
			return _selectionRect;
		}
		
		Rectangle _selectionRect;
		TextCase _cacheCase;

		/// <summary>
		/// Starts at -1 so it matches no real index, though an empty cache already forces a rebuild
		/// on the first read.
		/// </summary>
		int _cacheId = -1;
		string _displayTextCache = "";
    }
}
