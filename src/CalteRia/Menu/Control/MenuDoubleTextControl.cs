/*
 * A menu control that draws two strings side by side as one block. Each string comes from its
 * override text if that is non-empty, otherwise from its localization key, and then has its case
 * setting applied. GetSize measures both strings with their fonts and scales. GetSelectionZone
 * turns that size into a hit rectangle whose bottom edge sits at Position. Render draws both
 * strings left-aligned from one start point, so the drawn text and the selection zone shift
 * together under TextAlignement.
 */
using CalteRia.Attributes;
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Localisation;
using static CalteRia.Graphics.Renderer;

namespace CalteRia.Menu.Control;

public class MenuDoubleTextControl : MenuObject
{
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Draw firstText with this font.")]
    public FontID FirstTextFont { get; set; } = new();

    /// <summary>
    /// Applies to the pair as a whole in GetSelectionZone and Render; each string is still drawn
    /// with Alignment.Left from the already shifted start.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Alignement of firstText.")]
    public Alignment TextAlignement { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText to draw.")]
    public LocID FirstText { get; set; } = new("mnuConfirm");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Affects rendering of firstText")]
    public TextCase FirstCase { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText color.")]
    public Color FirstTextColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Outline color.")]
    public Color FirstOutlineColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText scale.")]
    public float FirstScale { get; set; }

    /// <summary>
    /// Used for both strings in Render, not only the first.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Keep firstText in safe frame.")]
    public bool KeepInSafeFrame { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Offset of drop shadow. (0,0 to have none")]
    public Vector2 FirstDropShadowOffset { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Drop shadow color.")]
    public Color FirstDropShadowColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description(
        "Overriding firstText. If not empty, will be used instead of localized FirstText.")]
    public string FirstOverrideString { get; set; }

    /// <summary>
    /// Override wins only when it has at least one character; otherwise the LocID lookup supplies
    /// the text, before any case change.
    /// </summary>
    public string FirstRawDisplayText
    {
        get
        {
            return string.IsNullOrEmpty(FirstOverrideString) ? FirstText.GetString() : FirstOverrideString;
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Draw firstText with this font.")]
    public FontID SecondTextFont { get; set; } = new();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText to draw.")]
    public LocID SecondText { get; set; } = new("mnuConfirm");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Affects rendering of firstText")]
    public TextCase SecondCase { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText color.")]
    public Color SecondTextColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Outline color.")]
    public Color SecondOutlineColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("FirstText scale.")]
    public float SecondScale { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Offset of drop shadow. (0,0 to have none")]
    public Vector2 SecondDropShadowOffset { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Drop shadow color.")]
    public Color SecondDropShadowColor { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description(
        "Overriding firstText. If not empty, will be used instead of localized FirstText.")]
    public string SecondOverrideString { get; set; }

    public string SecondRawDisplayText
    {
        get
        {
            return string.IsNullOrEmpty(SecondOverrideString) ? SecondText.GetString() : SecondOverrideString;
        }
    }

    /// <summary>
    /// A null raw string stays null here, and GetSize and Render then skip this text. ToLower and
    /// ToUpper use the current culture, and any other TextCase returns the text unchanged.
    /// </summary>
    public string FirstDisplayText
    {
        get
        {
            var rawText = FirstRawDisplayText;
            if (rawText == null) return null;
            return FirstCase switch
            {
                TextCase.Lowercase => rawText.ToLower(),
                TextCase.Uppercase => rawText.ToUpper(),
                _ => rawText
            };
        }
    }

    /// <summary>
    /// Same rules as FirstDisplayText, using SecondCase and the second string's override and key.
    /// </summary>
    public string SecondDisplayText
    {
        get
        {
            var rawText = SecondRawDisplayText;
            if (rawText == null) return null;
            return SecondCase switch
            {
                TextCase.Lowercase => rawText.ToLower(),
                TextCase.Uppercase => rawText.ToUpper(),
                _ => rawText
            };
        }
    }

    /// <summary>
    /// Defaults give white text with no visible outline, a zero shadow offset, scale 1 and empty
    /// overrides, so both halves show localized text until configured.
    /// </summary>
    public MenuDoubleTextControl()
    {
        TextAlignement = Alignment.Left;
        FirstTextColor = Color.White;
        FirstOutlineColor = Color.Transparent;
        FirstDropShadowOffset = Vector2.Zero;
        FirstDropShadowColor = Color.Black;
        FirstCase = TextCase.Normal;
        FirstOverrideString = "";
        FirstScale = 1f;
        SecondTextColor = Color.White;
        SecondOutlineColor = Color.Transparent;
        SecondDropShadowOffset = Vector2.Zero;
        SecondDropShadowColor = Color.Black;
        SecondCase = TextCase.Normal;
        SecondOverrideString = "";
        SecondScale = 1f;
    }

    /// <summary>
    /// Combined footprint of both strings. Example: first measures (40,10) at scale 1, second
    /// (20,12) at scale 1.5 → second becomes (30,18), result (40+30+1, max(10,18)) = (71,18).
    /// </summary>
    public Vector2 GetSize()
    {
        var renderer = Renderer.Singleton;
        // Without a renderer nothing can be measured, so a 1×1 size is returned instead of a real
        // measurement.
        if (renderer == null) return Vector2.One;

        var displayedText = FirstDisplayText;
        var sizeText = Vector2.Zero;
        if (displayedText != null)
        {
            // Measurement is multiplied by FirstScale so the size matches what Render draws at
            // that scale.
            sizeText = renderer.MeasureString(FirstTextFont.GetFontIndex(), displayedText) * FirstScale;
        }

        var displayedTextSecond = SecondDisplayText;
        var sizeText2 = Vector2.Zero;
        if (displayedTextSecond != null)
        {
            sizeText2 = renderer.MeasureString(
                    SecondTextFont.GetFontIndex(), displayedTextSecond)
                * SecondScale;
        }

        // The extra 1.0f is the gap Render places between the strings; height is the taller
        // string, so mixed scales still fit the zone.
        return new Vector2(sizeText.X + sizeText2.X + 1.0f, MathF.Max(sizeText.Y, sizeText2.Y));
    }

    public override Rectangle GetSelectionZone()
    {
        var size = GetSize();
        if (size == Vector2.Zero) return Rectangle.Empty;

        // Position marks the bottom-left for left alignment: the rectangle extends upward by the
        // height. The int casts truncate fractional coordinates toward zero.
        var rect = new Rectangle((int)Position.X, (int)(Position.Y - size.Y), (int)size.X, (int)size.Y);
        switch (TextAlignement)
        {
            case Alignment.Left:
                break;
            case Alignment.Centered:
                // Example: Position.X = 100, width 71 → X = 100 − (int)35.5 = 65.
                rect.X -= (int)(size.X / 2.0f);
                break;
            case Alignment.Right:
                rect.X -= (int)size.X;
                break;
            // Alignments not listed keep the unshifted rectangle, the same result as Left.
            default:
                return rect;
        }

        return rect;
    }

    /// <summary>
    /// The second text begins at Position2D plus the first text's scaled width plus a 1-unit gap,
    /// the same gap GetSize adds. The alignment shifts both texts together as one block, matching
    /// GetSelectionZone, so they stay side by side as measured.
    /// </summary>
    public override void Render()
    {
        // Base rendering runs first, before either string is drawn.
        base.Render();
        var renderer = Renderer.Singleton;

        var displayedText = FirstDisplayText;
        var sizeText = Vector2.Zero;
        // Render starts from Position2D, whereas GetSelectionZone uses Position.
        var start = Position2D;
        // GetSize re-measures both strings here, so the shift uses the same total width as the
        // selection zone.
        if (TextAlignement == Alignment.Centered) start.X -= GetSize().X / 2.0f;
        else if (TextAlignement == Alignment.Right) start.X -= GetSize().X;
        if (displayedText != null)
        {
            // sizeText stays zero when the first string is null, so the second string then starts
            // just 1 unit right of start.
            sizeText = Renderer.Singleton.MeasureString(FirstTextFont.GetFontIndex(), displayedText) *
                       FirstScale;
            renderer.DrawTextAlignedDropShadow(
                FirstTextFont.GetFontIndex(),
                start,
                FirstDropShadowOffset,
                displayedText,
                FirstTextColor,
                FirstOutlineColor,
                FirstDropShadowColor,
                Alignment.Left,
                FirstScale,
                keepInSafeFrame: KeepInSafeFrame,
                renderPriority: GetRenderPriority());
        }
        
        var displayedTextSecond = SecondDisplayText;
        if (displayedTextSecond != null)
        {
            renderer.DrawTextAlignedDropShadow(
                SecondTextFont.GetFontIndex(),
                start + new Vector2(sizeText.X + 1.0f, 0.0f),
                SecondDropShadowOffset,
                displayedTextSecond,
                SecondTextColor,
                SecondOutlineColor,
                SecondDropShadowColor,
                Alignment.Left,
                SecondScale,
                keepInSafeFrame: KeepInSafeFrame,
                renderPriority: GetRenderPriority());
        }
    }
}
