using System;

namespace CalteRia.Types
{
    /// <summary>
    /// A direction on the ground plane and a tilt above it, in degrees or radians as the owner
    /// says (ParticleFX keeps radians, particle data keeps degrees).
    /// </summary>
    [Serializable]
    public record struct AnglePair(float Direction, float Tilt)
    {
        public static readonly AnglePair Zero = new AnglePair(0, 0);

        public static AnglePair operator +(AnglePair a, AnglePair b) => new AnglePair(a.Direction + b.Direction, a.Tilt + b.Tilt);
        public static AnglePair operator *(float factor, AnglePair a) => new AnglePair(factor * a.Direction, factor * a.Tilt);

        public override string ToString()
        {
            return Direction + ", " + Tilt;
        }
    }
}
