/*
 * Defines a menu element that draws one piece of text, taken from an override string when that is
 * set and from a localized ID otherwise. Case conversion is applied to that text, and the result
 * is stored so the conversion only runs when the stored string no longer matches the raw text. The
 * measured size, scaled by Scale, gives a selection rectangle placed according to the alignment.
 * Render hands the text, fonts, colors, drop shadow and line window to the renderer singleton.
 * When LineBreakSize is set, Render also changes the renderer's shared line break size for the
 * duration of the draw.
 */
using CalteRia.Attributes;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.Localisation;
using CalteRia.Types;
using System.ComponentModel;
using Microsoft.Xna.Framework;

namespace CalteRia.Menu.Control
{
    public class MenuTextControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new FontID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Color"), Description("Text color.")]
        public OptionalColorID TextColor { get; set; } = new OptionalColorID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Color"), Description("Text color.")]
        public OptionalColorID TextGradientColor { get; set; } = new OptionalColorID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Color"), Description("Outline color.")]
        public OptionalColorID OutlineColor { get; set; } = new OptionalColorID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Text"), Description("Text to draw.")]
        public LocID Text { get; set; } = new LocID("mnuConfirm");
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Color"), Description("Drop shadow color.")]
        public OptionalColorID DropShadowColor { get; set; } = new OptionalColorID();
        /// <summary>
        /// Caps how many lines the renderer draws; int.MaxValue means no cap. Reset puts it back to
        /// that value.
        /// </summary>
        public int MaxLinesShown { get; set; } = int.MaxValue;

        public MenuTextControl()
        {
            // These fallbacks apply when no color ID is chosen: white text, no visible gradient or
            // outline, and a black shadow.
            TextGradientColor.ColorWhenEmpty = Color.Transparent;
            TextColor.ColorWhenEmpty = Color.White;
            TextAlignement = Alignment.Left;
            OutlineColor.ColorWhenEmpty = Color.Transparent;

            // A zero offset means no drop shadow, as the property description states.
            DropShadowOffset = Vector2.Zero;
            DropShadowColor.ColorWhenEmpty = Color.Black;

            Case = TextCase.Normal;
            OverrideString = "";
            Scale = 1.0f;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Affects rendering of text")]
        public TextCase Case { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Text scale.")]
        public float Scale { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Text"), Description("How big to offset lines.")]
        public int LineBreakSize { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Alignement of text.")]
        public Alignment TextAlignement { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Keep text in safe frame.")]
        public bool KeepInSafeFrame { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 DropShadowOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Text"), Description("Overriding text. If not empty, will be used instead of localized Text.")]
        public string OverrideString { get; set; }

        public string RawDisplayText
        {
            get
            {
                // Empty overriding string -> use regular text 
                if (string.IsNullOrEmpty(OverrideString))
                {
                    // Returns null when Text is null, and callers treat a null result as nothing
                    // to draw or measure.
                    return Text?.GetString();
                }
                else
                {
                    return OverrideString;
                }
            }
        }

        // Case influencing displayed text
        private string _displayTextCached = "";
        public string DisplayText
        {
            get
            {
                var curText = RawDisplayText;
                // The stored string holds the case-converted text, so this comparison is against
                // the converted form and not the raw text.
                if(_displayTextCached != curText)
                {
                    _displayTextCached = curText;
                    switch (Case)
                    {
                        case TextCase.Lowercase:
                            // The PreserveSpecialCode variants are used so that embedded special
                            // codes are left as they are while the visible letters change case.
                            _displayTextCached = GameFont.ToLowerPreserveSpecialCode(_displayTextCached);
                            break;
                        case TextCase.Uppercase:
                            _displayTextCached = GameFont.ToUpperPreserveSpecialCode(_displayTextCached);
                            break;
                    }
                }

                return _displayTextCached;
             }
        }

        /// <summary>
        /// Index of the first line to draw; it is passed with MaxLinesShown so that only a window
        /// of a long text is shown.
        /// </summary>
        public int FirstLineShown { get; set; }

        public override void Reset()
        {
            base.Reset();
            MaxLinesShown = int.MaxValue;
        }

        public Vector2 GetSize()
        {
            var text = DisplayText;
            if (text == null) return Vector2.Zero;
            // The lifted multiplication keeps the value nullable, so when no renderer exists the
            // size falls back to (1,1) instead of zero.
            return Renderer.Singleton?.MeasureString(TextFont.GetFontIndex(), text, false) * Scale ?? Vector2.One;
        }

        public override Rectangle GetSelectionZone()
        {
            var textSize = GetSize();
            // A zero size, meaning there is no text, gives an empty zone that cannot be selected.
            if (textSize == Vector2.Zero) return Rectangle.Empty;
            // Position is treated as the bottom edge of the text, so the zone extends upward by
            // the text height.
            var zone = new Rectangle((int)Position.X, (int)(Position.Y - textSize.Y), (int)textSize.X, (int)textSize.Y);
            if (TextAlignement == Alignment.Centered)
            {
                // Worked example: with Position (100,200) and a size of (80,20), left alignment
                // gives x=100, y=180; centered gives x=60; right alignment shifts it to x=20.
                zone.X -= (int)(textSize.X / 2.0f);
            }
            else if (TextAlignement == Alignment.Right)
            {
                zone.X -= (int)(textSize.X);
            }
            return zone;
        }

        public override void Render()
        {
            var r = Renderer.Singleton;

            // Zero means keep whatever line spacing the renderer already has.
            if (LineBreakSize != 0)
            {
                // The line break size is set before base.Render so that it is in effect for the
                // whole draw.
                r.LineBreakSize = LineBreakSize;
            }

            base.Render();

            var text = DisplayText;
            if (text != null)
            {
                var color = TextColor.GetColor();
                var color2 = TextGradientColor.GetColor();
                // A forced color overrides both the normal and gradient colors, so the text is
                // drawn in one flat color.
                if (ForcedTextColor != null)
                {
                    color = ForcedTextColor.Value;
                    color2 = ForcedTextColor.Value;
                }
                r.DrawTextAlignedDropShadow(TextFont.GetFontIndex(),
                       Position2D,
                       DropShadowOffset,
                       text,
                       color,
                       OutlineColor.GetColor(),
                       DropShadowColor.GetColor(),
                       color2,
                       TextAlignement,
                       Scale,
                       GetRenderPriority(),
                       KeepInSafeFrame,
                       MaxLinesShown,
                       FirstLineShown);
            }

            if (LineBreakSize != 0)
            {
                // Resets the shared renderer value after drawing so this control's spacing does
                // not carry over to text drawn later.
                r.LineBreakSize = int.MaxValue;
            }
        }

        public override MenuObject Clone()
        {
            var res = (MenuTextControl)base.Clone();
            // Only TextFont and Text are cloned explicitly here; every other property comes from
            // base.Clone.
            res.TextFont = (FontID)TextFont.Clone();
            res.Text = (LocID)Text?.Clone();
            return res;
        }
    }
}
