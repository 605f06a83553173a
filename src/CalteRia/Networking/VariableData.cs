/*
 * Wraps a value as one of four kinds. SetData sorts the given object by its runtime type, clears
 * the other fields and fills the matching one. Equals and GetHashCode then compare the kind and
 * all four fields, so wrappers built from different objects can still be equal.
 */
using System;

namespace CalteRia.Networking
{
    /// <summary>A value of a lobby attribute: a bool, a double, a whole number or a text.</summary>
    public class VariableData : IEquatable<VariableData>
    {
        public enum VariableType
        {
            Bool,
            Double,
            Int64,
            String
        }

        public VariableData(object data)
        {
            SetData(data);
        }

        public VariableType Type { get; private set; }
        public bool AsBool { get; private set; }
        public double AsDouble { get; private set; }
        public long AsInt64 { get; private set; }
        public string AsString { get; private set; }

        /// <summary>Takes a bool, a floating-point or a whole number, or anything else as its text.</summary>
        public void SetData(object data)
        {
            // Every field is cleared first so the unused ones stay at their defaults, which
            // equality and hashing also compare.
            AsBool = false;
            AsDouble = 0;
            AsInt64 = 0;
            AsString = null;
            switch (data)
            {
                case bool b: Type = VariableType.Bool; AsBool = b; break;
                // A float widens to double, so 0.1f is stored as about 0.100000001 and does not
                // equal a wrapped 0.1.
                case float f: Type = VariableType.Double; AsDouble = f; break;
                case double d: Type = VariableType.Double; AsDouble = d; break;
                // Enums are matched before the integer case, so they become their underlying
                // number. A ulong, char or decimal falls through to the text case.
                case Enum e: Type = VariableType.Int64; AsInt64 = Convert.ToInt64(e); break;
                case sbyte or byte or short or ushort or int or uint or long: Type = VariableType.Int64; AsInt64 = Convert.ToInt64(data); break;
                default: Type = VariableType.String; AsString = data?.ToString() ?? ""; break;
            }
        }

        public bool Equals(VariableData other)
        {
            return other != null && Type == other.Type && AsBool == other.AsBool && AsDouble.Equals(other.AsDouble) && AsInt64 == other.AsInt64 && AsString == other.AsString;
        }

        public override bool Equals(object obj)
        {
            // Any other non-null object is wrapped first: new VariableData(3).Equals(3) is true,
            // but Equals(3.0) is false because 3.0 becomes a Double.
            return obj is VariableData other ? Equals(other) : obj != null && Equals(new VariableData(obj));
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, AsBool, AsDouble, AsInt64, AsString);
        }
    }
}
