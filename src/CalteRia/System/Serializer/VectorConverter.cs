/*
 * Converts Vector2, Vector3, Vector4, PropertyVector2 and AnglePair to and from one JSON string of
 * space-separated floats. WriteJson collects each type's components, in order, into a float list
 * and joins them with invariant formatting. FromString parses every piece to a float first and
 * then builds the type named by objectType. Parse failures are logged and return Vector2.Zero
 * whichever type was requested.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia.Types;
using CalteRia.Helper;
using System;
using System.Globalization;
using NLog;
using System.Collections.Generic;
using System.Linq;

namespace CalteRia.Serializer
{
    public class VectorConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return typeof(Vector2) == objectType 
                || typeof(PropertyVector2) == objectType
                || typeof(Vector3) == objectType
                || typeof(Vector4) == objectType
                || typeof(AnglePair) == objectType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var components = new List<float>();

            // Types are matched exactly through GetType, and a value that is none of the listed
            // types is cast to Vector2 in the final branch.
            if (typeof(PropertyVector2) == value.GetType())
            {
                var propertyVec = (PropertyVector2)value;

                components.Add(propertyVec.X);
                components.Add(propertyVec.Y);
            }
            else if (typeof(Vector3) == value.GetType())
            {
                var vec = (Vector3)value;
                components.Add(vec.X);
                components.Add(vec.Y);
                components.Add(vec.Z);
            }
            else if (typeof(Vector4) == value.GetType())
            {
                var vec = (Vector4)value;
                components.Add(vec.X);
                components.Add(vec.Y);
                components.Add(vec.Z);
                components.Add(vec.W);
            }
            else if (typeof(AnglePair) == value.GetType())
            {
                var pair = (AnglePair)value;
                // AnglePair is stored as Direction then Tilt, and FromString passes the two
                // numbers to the constructor in that same order.
                components.Add(pair.Direction);
                components.Add(pair.Tilt);
            }
            else
            {
                var vec = (Vector2)value;

                components.Add(vec.X);
                components.Add(vec.Y);
            }


            // A Vector3 of (1.5, -2, 0) becomes "1.5 -2 0"; the invariant culture keeps the dot
            // whatever the locale.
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
                // All pieces are parsed before the type is checked, so one bad piece fails the
                // whole value. Trailing commas are trimmed, so "1, 2" also reads as (1, 2). Pieces
                // beyond what the type needs are ignored, while too few throw on the missing index
                // and are caught.
                var elements = value.Split(' ').Select(x => float.Parse(x.Trim(','), Helpers.NumberFormat)).ToArray();
                if (typeof(PropertyVector2) == objectType)
                {
                    var vec = new PropertyVector2();
                    vec.X = elements[0];
                    vec.Y = elements[1];
                    return vec;
                }
                else if (objectType == typeof(Vector4))
                {
                    return new Vector4(elements[0],
                                    elements[1],
                                    elements[2],
                                    elements[3]);
                }
                else if (objectType == typeof(Vector3))
                {
                    return new Vector3(elements[0], elements[1], elements[2]);
                }
                else if (objectType == typeof(AnglePair))
                {
                    return new AnglePair(elements[0], elements[1]);
                }
                else
                {
                    return new Vector2(elements[0], elements[1]);
                }
            }
            catch (Exception e)
            {
                log.Error("Error converting json '{0}' to a {1} : {2}", value, objectType.Name, e.Message);
            }

            return Vector2.Zero;
        }
    }
}
