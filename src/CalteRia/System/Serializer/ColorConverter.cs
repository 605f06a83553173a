/*
 * Converts XNA Color values to and from a single JSON string of four channel numbers. WriteJson
 * formats the channels, and ReadJson hands the token's text to FromString. FromString splits the
 * text on commas, parses each channel and falls back to white when parsing fails.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using NLog;
using System;
using System.Globalization;

namespace CalteRia.Serializer
{
    public class ColorConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return typeof(Color) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var color = (Color)value;
            var listspace = CultureInfo.InvariantCulture.TextInfo.ListSeparator;
            // Channels are written in R, G, B, A order, separated by a comma (the invariant
            // culture's list separator, which the reader splits on) plus a space, e.g.
            // "255, 128, 0, 255".
            var str = $"{color.R}{listspace} {color.G}{listspace} {color.B}{listspace} {color.A}";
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
                // Every piece after the first keeps the leading space that WriteJson wrote;
                // int.Parse accepts leading whitespace, so " 128" parses as 128. Text with fewer
                // than four pieces throws on the missing index and is caught below.
                var elements = value.Split(',');
                int r = int.Parse(elements[0]);
                int g = int.Parse(elements[1]);
                int b = int.Parse(elements[2]);
                int a = int.Parse(elements[3]);
                return new Color(r, g, b, a);
            }
            catch (Exception)
            {
                log.Error("Error converting json '{0}' to a Color", value.ToString());
            }

            // Reached only after a logged failure, so malformed input yields white rather than an
            // exception.
            return Color.White;
        }

    }
}
