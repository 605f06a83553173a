using System;
using CalteRia.Helper;

namespace CalteRia.Types
{
    /// <summary>
    /// A closed interval [Min, Max] of floats.
    /// </summary>
    [Serializable]
    public struct Range : IEquatable<Range>
    {
        public static readonly Range Zero = new Range(0, 0);

        public float Min { get; set; }
        public float Max { get; set; }

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>True when the two intervals share at least one point; touching ends count.</summary>
        public bool Intersects(Range other)
        {
            return Min <= other.Max && other.Min <= Max;
        }

        /// <summary>The interval moved by offset.</summary>
        public Range Offset(float offset)
        {
            return new Range(Min + offset, Max + offset);
        }

        /// <summary>A value in [Min, Max) drawn from the engine's shared random generator.</summary>
        public float GetRandomFloat()
        {
            return SyrirenMath.GetRandom(Min, Max);
        }

        public bool Equals(Range other)
        {
            return Min == other.Min && Max == other.Max;
        }

        public override bool Equals(object obj)
        {
            return obj is Range other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Min, Max);
        }

        public static bool operator ==(Range a, Range b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Range a, Range b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "[" + Min + ", " + Max + "]";
        }
    }
}
