/*
 * Holds a list of PropertyData entries under the XML root ClassPropertyInfo and registers vector,
 * rectangle and list types with XmlSerializer so they can be handled where a more general type is
 * declared.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia
{
    [Serializable]
    [XmlRootAttribute("ClassPropertyInfo")]
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    [XmlInclude(typeof(List<Types.PropertyVector2>))]
    public class ClassPropertyInfo
    {
        [XmlElement("ClassOptions")]
        public List<PropertyData> ClassOptions = new List<PropertyData>();
        /// <summary>
        /// XmlSerializer requires this public parameterless constructor.
        /// </summary>
        public ClassPropertyInfo()
        {
            ClassOptions = new List<PropertyData>();
        }
    }
}
