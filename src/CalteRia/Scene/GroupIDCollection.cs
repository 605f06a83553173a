/*
 * Declares a List of GroupID values. TypeDecorator attributes attach a generic list converter and
 * Xceed's expandable-object attribute, which let a property grid expand and edit the list.
 * EOConverter only passes GetProperties through to ExpandableObjectConverter unchanged.
 */
namespace CalteRia.Scene;

using System.Collections.Generic;
using Attributes;

public class EOConverter : System.ComponentModel.ExpandableObjectConverter
{
    public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.ComponentModel.ITypeDescriptorContext context, object value, System.Attribute[] attributes)
    {
        return base.GetProperties(context, value, attributes);
    }
}
[TypeDecorator(
    "System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",  
    "SyrirenEditor.Editor.TypeEditor.ListCollectionConverter`1[[CalteRia.Scene.GroupID, CalteRia]], SyrirenEditor")]

[TypeDecorator("Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit")]
public class GroupIDCollection : List<GroupID>
{
    public GroupIDCollection() { }

    /// <summary>
    /// Copies the element references into a new list, so both lists share the same GroupID objects.
    /// </summary>
    public GroupIDCollection(GroupIDCollection other) : base(other) { }

    public GroupIDCollection(IEnumerable<GroupID> other) : base(other) { }
}
