/*
 * A plain list of SoundID values with copy constructors. The attributes name, as strings, an
 * editor type converter and an expandable property-grid display for it.
 */
using CalteRia.Attributes;
using System;
using System.Collections.Generic;

namespace CalteRia.Audio
{
    [TypeDecorator("System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", "SyrirenEditor.Editor.TypeEditor.ListCollectionConverter`1[[CalteRia.Audio.SoundID, CalteRia]], SyrirenEditor")]
    [TypeDecorator("Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit")]
    public class SoundIDCollection : List<SoundID>
    {
        public SoundIDCollection() { }
        public SoundIDCollection(SoundIDCollection other) : base(other) { }
        public SoundIDCollection(IEnumerable<SoundID> other) : base(other) { }
    }
}
