/*
 * Writes GameObject2d instances as JSON objects holding a "$type" entry and one entry per property
 * from GetProperties. A plain base scene object with one property or fewer is written as null
 * instead. This converter only writes, because CanRead is false.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

namespace CalteRia.Serializer
{
    public class GameObject2dConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(GameObject2d).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            GameObject2d obj = (GameObject2d)value;
            Type nodeType = obj.GetType();

            var props = obj.GetProperties(SyrirenObject.SerializingScope, true);

            // Don't serialize base objects with no custom properties.
            if (!obj.IsBaseSceneObject || props.Count > 1)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("$type");
                // The type string is wrapped in quotes and written raw, so the writer does not
                // escape it.
                writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(nodeType) + "\"");

                foreach (var prop in props)
                {
                    writer.WritePropertyName(prop.Name);
                    serializer.Serialize(writer, prop.PropertyValue);
                }

                writer.WriteEndObject();
            }
            else
            {
                // The whole object is replaced by null in the output.
                writer.WriteNull();
            }
        }

        /// <summary>
        /// With CanRead false, Json.NET uses its own reading for these types and does not call
        /// ReadJson.
        /// </summary>
        public override bool CanRead { get { return false; } }

        public override object ReadJson(JsonReader reader, Type objectType,
           object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
