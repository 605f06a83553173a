/*
 * Writes an XNA Rectangle as "X Y Width Height" in one JSON string and parses that form back.
 * Rectangle.Empty is returned when the text cannot be read.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using NLog;
using System;

namespace CalteRia.Serializer
{
    public class RectangleConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return typeof(Rectangle) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var rec = (Rectangle)value;
            // Integers need no culture handling, and negative values keep their sign, e.g. "-4 0
            // 32 16".
            var str = $"{rec.X} {rec.Y} {rec.Width} {rec.Height}";
            writer.WriteValue(str);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return FromString(reader.Value.ToString(), objectType);
        }

        public object FromString(string value, Type objectType)
        {
            try
            {
                // Only single spaces separate the pieces, so comma-separated text or doubled
                // spaces fail to parse and end in the logged error.
                var elements = value.Split(' ');
                int x = int.Parse(elements[0]);
                int y = int.Parse(elements[1]);
                int width = int.Parse(elements[2]);
                int height = int.Parse(elements[3]);
                return new Rectangle(x, y, width, height);
            }
            catch (Exception)
            {
                log.Error("Error converting json '{0}' to a Rectangle", value.ToString());
            }

            return Rectangle.Empty;
        }
    }
}
