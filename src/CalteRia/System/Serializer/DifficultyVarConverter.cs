/*
 * Serialises DifficultyInt and DifficultyFloat as one JSON string that holds the Easy, Normal and
 * Hard values in that order, separated by spaces. ReadJson and FromString pick the target type
 * from objectType and parse each space-separated piece, so both types round-trip through the same
 * text form. Parse failures are logged and produce null.
 */
using Newtonsoft.Json;
using NLog;
using CalteRia.Data;
using CalteRia.Helper;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace CalteRia.Serializer
{
    // writes and reads DifficultyVar<type> objects.
    public class DifficultyVarConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return typeof(DifficultyInt) == objectType
                || typeof(DifficultyFloat) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Both types are collected as floats, so an int value is written in its float form; 3
            // prints as "3", which int.Parse reads back.
            var components = new List<float>();

            if (typeof(DifficultyInt) == value.GetType())
            {
                var conv = (DifficultyInt)value;

                components.Add(conv.Easy);
                components.Add(conv.Normal);
                components.Add(conv.Hard);
            }
            else if (typeof(DifficultyFloat) == value.GetType())
            {
                var conv = (DifficultyFloat)value;
                components.Add(conv.Easy);
                components.Add(conv.Normal);
                components.Add(conv.Hard);
            }

            // The invariant culture keeps the decimal point a dot whatever the machine's locale,
            // and Aggregate joins the pieces with single spaces, e.g. 1, 2.5, 4 becomes "1 2.5 4".
            var str = components.Select(x => x.ToString(CultureInfo.InvariantCulture)).Aggregate((q, w) => $"{q} {w}");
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
                if(objectType == typeof(DifficultyInt))
                {
                    // Trim(',') lets comma-separated text such as "1, 2, 3" parse too. A doubled
                    // space yields an empty piece, which makes int.Parse throw, and that is caught
                    // below. Pieces beyond the third are ignored, while fewer than three throw on
                    // the missing index.
                    var elements = value.Split(' ').Select(x => int.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new DifficultyInt(elements[0], elements[1], elements[2]);
                }
                else if(objectType == typeof(DifficultyFloat))
                {
                    var elements = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new DifficultyFloat(elements[0], elements[1], elements[2]);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (Exception e)
            {
                log.Error("Error converting json '{0}' to a {1} : {2}", value, objectType.Name, e.Message);
            }

            return null;
        }
    }
}
