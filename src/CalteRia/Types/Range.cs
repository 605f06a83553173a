using System;
using CalteRia.Helper;

namespace CalteRia.Types
{
    /// <summary>
    /// A closed interval [Min, Max] of floats.
    /// </summary>
    [Serializable]
    public record struct Range(float Min, float Max)
    {
        public static readonly Range Zero = new Range(0, 0);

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

        public override string ToString()
        {
            return "[" + Min + ", " + Max + "]";
        }
    }
}
