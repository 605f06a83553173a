/*
 * An editor list of FontListItem entries; the weaver attribute adds change notification, and Items
 * is overridden as a plain auto-property.
 */
using System.Collections.Generic;
using PropertyChanged;
using CalteRia.Attributes;
using CalteRia.Data;

namespace CalteRia.Graphics.Font
{
    /// <summary>The fonts of Global\Fonts, in index order.</summary>
    [SyrirenSerializable]
    [AddINotifyPropertyChangedInterface]
    public class FontList : EditorList<FontListItem>
    {
        public override List<FontListItem> Items { get; set; }
    }
}
