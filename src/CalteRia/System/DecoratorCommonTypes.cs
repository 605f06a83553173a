/*
 * String constants holding the assembly-qualified names of the component-model TypeConverter
 * attribute and a WPF property grid's ExpandableObject attribute, for code that has to name these
 * attribute types as text instead of by type reference.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.System.Input;
using CalteRia.System.Serializer;
using Syriren.Extensions;

namespace CalteRia.System
{
    public static class DecoratorCommonTypes
    {
        public const string TYPECONVERTER = "System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public const string EXPANDABLEOBJECTATTRIBUTE = "Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit";
    }
}
