/*
 * Stores a GameObjectHandle as the string form of its Guid ID and rebuilds a handle from that
 * string.
 */
using Newtonsoft.Json;
using CalteRia.GameObject;
using CalteRia.Serializer;
using System;

namespace CalteRia.TypeConverters
{
    public class GameObjectHandleTypeConverter : JsonConverter, IStringConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return typeof(GameObjectHandle) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return FromString(reader.Value.ToString(), objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var handle = (GameObjectHandle)value;
            // Guid.ToString() gives the hyphenated 36-character form, which new Guid(string) in
            // FromString accepts.
            writer.WriteValue(handle.ID.ToString());
        }

        public object FromString(string value, Type objectType)
        {
            // Null input, or text that is not a valid Guid, leaves the ID as Guid.Empty. Parse
            // errors are swallowed, so reading still yields a handle.
            Guid id = Guid.Empty;
            if (value != null)
            {
                try
                {
                    id = new Guid(value);
                }
                catch (Exception)
                {

                }
            }
            return new GameObjectHandle(id);
        }
    }
}
