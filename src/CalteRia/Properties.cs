/*
 * Carries a named property value between reflection, JSON and XML serialization. PropertyData
 * pairs a name with an object value and, when built from a PropertyInfo, reads the
 * GameObjectAttributes scope to decide whether the value may sit on a template, an instance or
 * both. IsInstance then reports where the value applies. TemplatePropertyInfo wraps a list of
 * these for XML and declares the concrete value types the serializer must expect.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using CalteRia.Serializer;

namespace CalteRia
{
    [Serializable]
    [JsonObject]
    [JsonConverter(typeof(PropertyDataConverter))]
    public class PropertyData
    {
        public string Name { get; set; } = "";

        /// <summary>
        /// Backing flag for IsInstance; it is only read while CanBeTemplate is true.
        /// </summary>
        private bool _instanceProperty;

        public PropertyData()
        {
        }

        public PropertyData(string name, object value)
        {
            Name = name;
            PropertyValue = value;
        }

        /// <summary>
        /// Without a GameObjectAttributes attribute, CanBeTemplate and CanBeInstance both stay
        /// false, so IsInstance returns true.
        /// </summary>
        public PropertyData(PropertyInfo prop, object value) : this(prop.Name, value)
        {
            Info = prop;

            CalteRia.Attributes.GameObjectAttributes attr = (CalteRia.Attributes.GameObjectAttributes)System.Attribute.GetCustomAttribute(prop, typeof(CalteRia.Attributes.GameObjectAttributes));

            if (attr != null)
            {
                // Instance scope gives template false and instance true, and Template scope the
                // reverse; any other scope sets both to true.
                CanBeTemplate = (attr.Scope != CalteRia.Attributes.GameObjectAttributes.PropertyScope.Instance);
                CanBeInstance = (attr.Scope != CalteRia.Attributes.GameObjectAttributes.PropertyScope.Template);
            }
        }

        public object PropertyValue { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public PropertyInfo Info { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool CanBeInstance { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool CanBeTemplate { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsInstance
        {
            // A property that cannot be template-level is always treated as instance-level,
            // whatever value was set.
            get { if (!CanBeTemplate) return true; return _instanceProperty; }
            set { _instanceProperty = value; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlRoot("ClassPropertyInfo")]
    [System.Xml.Serialization.XmlInclude(typeof(Microsoft.Xna.Framework.Vector3))]
    [System.Xml.Serialization.XmlInclude(typeof(Microsoft.Xna.Framework.Rectangle))]
    [System.Xml.Serialization.XmlInclude(typeof(System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2>))]
    [System.Xml.Serialization.XmlInclude(typeof(System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3>))]
    [System.Xml.Serialization.XmlInclude(typeof(System.Collections.Generic.List<Microsoft.Xna.Framework.Rectangle>))]
    [System.Xml.Serialization.XmlInclude(typeof(System.Collections.Generic.List<CalteRia.Types.PropertyVector2>))]
    public class TemplatePropertyInfo
    {
        /// <summary>
        /// Serialized under the ClassOptions element name; the XmlInclude attributes on the class
        /// let the serializer handle those types when they appear in PropertyValue.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ClassOptions")]
        public System.Collections.Generic.List<PropertyData> TemplateOptions = new System.Collections.Generic.List<PropertyData>();

        public TemplatePropertyInfo()
        {
            TemplateOptions = new System.Collections.Generic.List<PropertyData>();
        }
    }
}
