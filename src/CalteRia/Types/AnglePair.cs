using System;

namespace CalteRia.Types
{
    /// <summary>
    /// A direction on the ground plane and a tilt above it, in degrees or radians as the owner
    /// says (ParticleFX keeps radians, particle data keeps degrees).
    /// </summary>
    [Serializable]
    public struct AnglePair : IEquatable<AnglePair>
    {
        public static readonly AnglePair Zero = new AnglePair(0, 0);

        public float Direction { get; set; }
        public float Tilt { get; set; }

        public AnglePair(float direction, float tilt)
        {
            Direction = direction;
            Tilt = tilt;
        }

        public bool Equals(AnglePair other)
        {
            return Direction == other.Direction && Tilt == other.Tilt;
        }

        public override bool Equals(object obj)
        {
            return obj is AnglePair other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Direction, Tilt);
        }

        public static bool operator ==(AnglePair a, AnglePair b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(AnglePair a, AnglePair b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return Direction + ", " + Tilt;
        }
    }
}
