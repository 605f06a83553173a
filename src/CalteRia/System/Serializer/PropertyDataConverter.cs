/*
 * Converts PropertyData to and from JSON with "$type", "Name", "ValueType" and "Value" entries.
 * The recorded value type tells ReadJson how to read the value back. ClassPropertyInfoConverter
 * only reads, filling ClassOptions on an instance that already exists.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CalteRia.Serializer
{
    public class PropertyDataConverter : JsonConverter
    {
        /// <summary>
        /// Accepts every type it is asked about, so it fits only where it is attached to
        /// PropertyData.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // always use for this type
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PropertyData data = (PropertyData)value;
            Type nodeType = value.GetType();

            writer.WriteStartObject();

            writer.WritePropertyName("$type");
            writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(nodeType) + "\"");

            writer.WritePropertyName("Name");
            writer.WriteValue(data.Name);

            writer.WritePropertyName("ValueType");
            // The runtime type of the value is recorded. A null PropertyValue makes GetType throw
            // here.
            nodeType = data.PropertyValue.GetType();
            writer.WriteRawValue("\"" + JsonSerializerHelper.GetTypeString(nodeType) + "\"");

            // Serialize the property's value
            writer.WritePropertyName("Value");
            serializer.Serialize(writer, data.PropertyValue);

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
           object existingValue, JsonSerializer serializer)
        {
            PropertyData data = new PropertyData();
            JObject item = JObject.Load(reader);

            data.Name = (string)item["Name"];
            // The recorded type name has "MonoGame.Framework" replaced with "FNA" before it is
            // resolved through Type.GetType.
            Type valueType = Type.GetType(((string)item["ValueType"]).Replace("MonoGame.Framework", "FNA"));

            // If the type cannot be resolved, the result carries only Name, and its value is left
            // unset.
            if (valueType == null)
                return data;

            if (!valueType.IsPrimitive)
            {
                try
                {
                    // A non-primitive value goes back through the serializer, so other converters
                    // can apply to it. If that fails, the value becomes a boxed int 0.
                    data.PropertyValue = serializer.Deserialize(item["Value"].CreateReader(), valueType);
                }
                catch (Exception)
                {
                    data.PropertyValue = new int();
                }
            }
            else
            {
                // A primitive value is converted straight from the JSON token.
                data.PropertyValue = item["Value"].ToObject(valueType);
            }

            return data;
        }
    }

    public class ClassPropertyInfoConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(ClassPropertyInfo) == objectType;
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
           object existingValue, JsonSerializer serializer)
        {
            // This relies on Json.NET passing in an existing instance, since a null here throws at
            // the assignment below. Only ClassOptions is replaced, and every other member keeps
            // its current value.
            ClassPropertyInfo classProps = (ClassPropertyInfo)existingValue;
            JObject obj = JObject.Load(reader);
            // this is a weird workaround to allow ClassOptions to be populated from the preserved reference list, otherwise it's null
            // we call the deserializer for the List directly
            classProps.ClassOptions = serializer.Deserialize<List<PropertyData>>(obj["ClassOptions"]["$values"].CreateReader());
            return classProps;

        }
    }
}
