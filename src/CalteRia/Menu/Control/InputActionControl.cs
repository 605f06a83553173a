/*
 * Draws the controller button combo bound to an action, followed by a line of text, and records
 * the combined on-screen area as the selection zone. Render first gets the full width from
 * GetWidth to apply the alignment. It then draws the buttons at the aligned start and the text
 * just after their width, with an optional drop shadow underneath. DisplayText supplies the text:
 * either OverrideString or the localised Text, converted to the chosen case and cached until the
 * text index, the case or the override changes. The button list is a scratch list that GetWidth
 * and Render each refill on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Attributes;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Helper;
using CalteRia.Localisation;
using CalteRia.Types;
using static CalteRia.Attributes.GameObjectAttributes;
namespace CalteRia.Menu.Control
{
	public class InputActionControl : MenuObject
	{
		/// <summary>
		/// cacheCase and cacheId record the Case and Text.Index that displayTextCache was built
		/// for; cacheId starts at -1 so the first DisplayText read always rebuilds.
		/// </summary>
		TextCase cacheCase;
		/// <summary>
		/// Screen area covered by the text and the button combo during the last Render;
		/// GetSelectionZone returns it, so it stays empty until the first render.
		/// </summary>
		Rectangle inputZone;
		int cacheId = -1;
		string displayTextCache = "";
		string overrideString = "";
		/// <summary>
		/// Scratch list that GetDefaultButtonsForAction fills with the buttons for Action; GetWidth
		/// and Render each refill it before use, so its contents hold only right after such a call.
		/// </summary>
		List<int> tempButtonList = new List<int>();

		public InputActionControl()
		{
			// Sets the color OutlineColor falls back to when it is empty to transparent.
			OutlineColor.ColorWhenEmpty = Color.Transparent;
		}

		#region Properties
		[GameObjectAttributes(PropertyScope.Instance)]
		[Category(CATEGORY_DISPLAY)]
		[Description("Action to use.")]
		public ActionIDProperty Action { get; set; } = new ActionIDProperty();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category(CATEGORY_TEXT)]
		[Description("How big to offset lines.")]
		public int LineBreakSize { get; set; }

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text color.")]
		public OptionalColorID TextColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text gradient color.")]
		public OptionalColorID TextGradientColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Outline color.")]
		public OptionalColorID OutlineColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Offset of drop shadow. (0,0 to have none")]
		public Vector2 DropShadowOffset { get; set; } = new Vector2(0f, 0f);

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Color of the inner portion of the drop shadow.")]
		public OptionalColorID DropShadowColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Color of the outline portion of the drop shadow.")]
		public OptionalColorID DropShadowOutlineColor { get; set; } = new OptionalColorID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Draw text with this font.")]
		public FontID TextFont { get; set; } = new FontID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Text to draw.")]
		public LocID Text { get; set; } = new LocID();

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Alignement of text.")]
		public Renderer.Alignment Alignement { get; set; }

		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Affects rendering of text")]
		public TextCase Case { get; set; }


		[GameObjectAttributes(PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overriding text. If not empty, will be used instead of localized Text.")]
		public string OverrideString {
			get
			{
				return overrideString;
			}
			set
			{
				// The cache check in DisplayText does not compare the override itself, so clearing
				// the cache here is what makes the next read pick up the new string; setting the
				// same value keeps the cache.
				if (overrideString != value)
				{
					displayTextCache = "";
					overrideString = value;
				}
			}
		}
		#endregion

		public string RawDisplayText
		{
			get
			{
				// A null or empty override falls back to the localised Text.
				if (string.IsNullOrEmpty(OverrideString))
				{
					return Text.GetString();
				}
				return OverrideString;
			}
		}
		public string DisplayText
		{
			get
			{
				// An empty cached string never counts as a hit, so empty text is rebuilt on every
				// read.
				if (!string.IsNullOrEmpty(displayTextCache) && cacheId == Text.Index && cacheCase == Case)
				{
					return displayTextCache;
				}
				displayTextCache = RawDisplayText;
				if (displayTextCache == null)
					return null;
				cacheCase = Case;
				// Lowercase and Uppercase go through GameFont's case helpers; any other Case keeps
				// the raw text.
				switch (cacheCase)
				{
					case TextCase.Lowercase:
						displayTextCache = GameFont.ToLowerPreserveSpecialCode(displayTextCache);
						break;
					case TextCase.Uppercase:
						displayTextCache = GameFont.ToUpperPreserveSpecialCode(displayTextCache);
						break;
				}
				cacheId = Text.Index;
				return displayTextCache;
			}
		}

		public override void Reset()
		{
			base.Reset();
			// Forgetting the cached index makes the next DisplayText read rebuild the text after a
			// reset.
			cacheId = -1;
		}

		public override Rectangle GetSelectionZone()
		{
			return inputZone;
		}

		public float GetWidth()
		{
			float w = 0f;
			// Width is the text width (zero when there is no text), plus the button combo width,
			// plus a 2-pixel gap. For example, text 120 wide and a combo 32 wide give 154.
			if (!string.IsNullOrEmpty(DisplayText))
			{
				w = Renderer.Singleton.MeasureString(TextFont.GetFontIndex(), DisplayText).X;
			}
			var controller = Renderer.Singleton.ButtonRender.CurrentController;
			// Uses the controller the button renderer currently shows, or the menu default when
			// that is null, so the measured glyphs match the ones Render draws.
			BaseController.GetDefaultButtonsForAction((controller ?? MenuController.DefaultController), Action.Action, out var padButton, tempButtonList);
			w += Renderer.Singleton.ButtonRender.MeasureButtonCombo(padButton, tempButtonList, TextFont.GetFontIndex()).X + 2;
			return w;
		}
		public override void Render()
		{
			Renderer renderer = Renderer.Singleton;
			// A LineBreakSize of 0 leaves the renderer's line spacing alone; any other value
			// applies for this draw and is reset to int.MaxValue at the end.
			if (LineBreakSize != 0)
				renderer.LineBreakSize = LineBreakSize;
			base.Render();
			float width = GetWidth();

			Vector2 pos = Position2D;
			EngineSettings settings = EngineSettings.Singleton;
			Vector2 displayButtonOffset = settings.ButtonDisplayTextOffset;
			switch (Alignement)
			{
				case Renderer.Alignment.Right:
					pos.X -= width;
					break;
				case Renderer.Alignment.Centered:
					// Centering shifts left by half the width after truncating it to an int: a
					// width of 101.6 becomes 101, and 101 / 2 moves the start 50 pixels.
					pos.X -= (int)width / 2;
					break;
			}

			var controller = Renderer.Singleton.ButtonRender.CurrentController;
			BaseController.GetDefaultButtonsForAction((controller ?? MenuController.DefaultController), Action.Action, out var padButton, tempButtonList);
			var refButtonsize = renderer.ButtonRender.MeasureButtonCombo(padButton, tempButtonList, TextFont.GetFontIndex());
			// originpos keeps the aligned start, where the buttons go, while the text starts after
			// the combo's width. For example, an aligned x of 200 with a 32-wide combo puts the
			// text at 232.
			Vector2 originpos = pos;
			pos.X += refButtonsize.X;

			Vector2 stringsize = Vector2.Zero;

			string displayText = DisplayText ?? "";

			// The height of "A" serves as the single-line height, and taller text is raised by
			// half the excess. For example, a 20-high line and 60-high text lift the text by 20.
			float forcedFontHeight = renderer.MeasureString(TextFont.GetFontIndex(), "A").Y;
			stringsize = renderer.MeasureString(TextFont.GetFontIndex(), displayText);
			if (stringsize.Y > forcedFontHeight)
				displayButtonOffset.Y -= (int)((stringsize.Y - forcedFontHeight) / 2);

			// Ignoring forced font color for drop shadow
			if (DropShadowOffset != Vector2.Zero)
			{
				// The forced color and the icon flag are saved before the shadow draw and restored
				// right after it, so the main text below still sees any forced color and draws its
				// icons.
				Color? tempForcedColor = renderer.ForcedTextColor;
				renderer.ForcedTextColor = null;
				bool currentDisableIconRendering = GameFont.DisableIconRendering;
				GameFont.DisableIconRendering = true; // prevent icon rendering on drop shadow
				renderer.DrawTextAligned(TextFont.GetFontIndex(), pos + DropShadowOffset + displayButtonOffset, displayText,
										 DropShadowColor.GetColor(), DropShadowOutlineColor.GetColor(), Renderer.Alignment.Left, renderPriority: GetRenderPriority());
				renderer.ForcedTextColor = tempForcedColor;
				GameFont.DisableIconRendering = currentDisableIconRendering;
			}
			renderer.DrawTextAligned(TextFont.GetFontIndex(), pos + displayButtonOffset, displayText, TextColor.GetColor(),
									 OutlineColor.GetColor(), TextGradientColor.GetColor(), Renderer.Alignment.Left, renderPriority: GetRenderPriority());

			// With vertical centering on, the buttons drop by a quarter of the combo height plus
			// the configured Y offset. For example, a 40-high combo and an offset of 2 lower them
			// by 12.
			Vector2 buttonOffset = settings.ButtonDisplayButtonVerticalCenter
				? new Vector2(0, (int)(refButtonsize.Y / 4) + settings.ButtonDisplayButtonOffset.Y)
				: new Vector2(0, settings.ButtonDisplayButtonOffset.Y);

			Rectangle newInputZone = renderer.ButtonRender.RenderButtonCombo(padButton, tempButtonList, TextFont.GetFontIndex(), originpos + buttonOffset, Renderer.Alignment.Left,
				TextColor.GetColor(), priority: GetRenderPriority());

			// The zone starts as the text rectangle, reaching upward from pos.Y by the text
			// height, then grows to include the button rectangle when RenderButtonCombo returned a
			// non-empty one.
			inputZone.X = (int)pos.X;
			inputZone.Y = (int)(pos.Y - stringsize.Y);
			inputZone.Width = (int)stringsize.X;
			inputZone.Height = (int)stringsize.Y;
			if (!newInputZone.IsEmpty)
				inputZone = Rectangle.Union(inputZone, newInputZone);

			// Writes int.MaxValue, not the value the renderer held before this draw.
			if (LineBreakSize != 0)
				renderer.LineBreakSize = int.MaxValue;
		}
	}
} // namespace CalteRia.Menu.Control
