/*
 * Serialises MultiplayerInt and MultiplayerFloat as one space-separated JSON string with one
 * number per entry, and parses that string back into the type named by objectType. The number of
 * values is not fixed: however many pieces the text holds become the array passed to the new
 * object's constructor. Failures are logged and yield null.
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
    // writes and reads MultiplayerVar<type> objects.
    public class MultiplayerVarConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return typeof(MultiplayerInt) == objectType
                || typeof(MultiplayerFloat) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var components = new List<float>();

            if (typeof(MultiplayerInt) == value.GetType())
            {
                var conv = (MultiplayerInt)value;

                // The loop passes indices 1 to Values.Length to Get, so a three-entry value writes
                // Get(1), Get(2) and Get(3).
                for(int i = 1; i <= conv.Values.Length; ++i)
                {
                    components.Add(conv.Get(i));
                }
            }
            else if (typeof(MultiplayerFloat) == value.GetType())
            {
                var conv = (MultiplayerFloat)value;

                for (int i = 1; i <= conv.Values.Length; ++i)
                {
                    components.Add(conv.Get(i));
                }
            }

            // The invariant culture keeps dots as decimal points. An empty Values array leaves
            // components empty, and Aggregate throws on an empty sequence.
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
                if (objectType == typeof(MultiplayerInt))
                {
                    // Every piece becomes one element, e.g. "1 2 4" gives an array of three.
                    // Trailing commas are trimmed, and an empty piece from doubled spaces makes
                    // Parse throw, which is caught below.
                    var elements = value.Split(' ').Select(x => int.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new MultiplayerInt(elements);
                }
                else if (objectType == typeof(MultiplayerFloat))
                {
                    var elements = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                    return new MultiplayerFloat(elements);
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
