/*
 * Makes an object expandable in a property grid, while listing only those of its properties that
 * carry a GameObjectAttributes attribute.
 */
using System;
using System.ComponentModel;

using CalteRia;

namespace Syriren
{
    public class GameObject2dConverter : ExpandableObjectConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // The caller's attribute filter is applied first, so a property must pass that filter
            // and also carry GameObjectAttributes.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);
            PropertyDescriptorCollection ret = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor i in properties)
            {
                bool found = false;

                // The loop stops at the first matching attribute, so a property is added only
                // once.
                for (int k = 0; k < i.Attributes.Count && !found; k++)
                {
                    if (i.Attributes[k] is GameObjectAttributes)
                    {
                        found = true;
                        ret.Add(i);
                    }
                }
            }

            return ret;
        }
    }
}
