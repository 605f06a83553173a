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

        public override string ToString()
        {
            return Direction + ", " + Tilt;
        }
    }
}
