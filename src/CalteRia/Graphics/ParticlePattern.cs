/*
 * ParticlePattern holds the editable look and motion settings of one kind of particle. Particle is
 * the mutable state of one live particle, which ParticleSystem fills from a pattern and an
 * instance and recycles through its pool.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;

namespace CalteRia.Graphics
{
    /// <summary>What one particle looks like and how it moves once spawned.</summary>
    [SyrirenSerializable]
    public class ParticlePattern
    {
        private const string CATEGORY_GENERAL = "1. General";

        [Category(CATEGORY_GENERAL)]
        public string Name { get; set; } = "";

        [Category(CATEGORY_GENERAL), AnimationPath]
        [Description("Animation set the particle is drawn with")]
        public string AnimationPath { get; set; } = "";

        [Category(CATEGORY_GENERAL)]
        [Description("Speed in pixels per second along the spawn angle")]
        public float Speed { get; set; } = 60;

        [Category(CATEGORY_GENERAL)]
        [Description("Seconds the particle lives")]
        public float TimeLimit { get; set; } = 1;

        [Category(CATEGORY_GENERAL)]
        [Description("Acceleration in pixels per second squared")]
        public Vector3 Gravity { get; set; }

        [Category(CATEGORY_GENERAL)]
        public Color StartColor { get; set; } = Color.White;

        /// <summary>
        /// ParticleSystem.Render blends from StartColor toward this by the share of TimeLimit used.
        /// </summary>
        [Category(CATEGORY_GENERAL)]
        [Description("The colour reached at the end of the particle's life")]
        public Color EndColor { get; set; } = Color.White;

        public static ParticlePattern CreateEditorDefault(string name)
        {
            return new ParticlePattern { Name = name };
        }

        public ParticlePattern Clone()
        {
            // A shallow copy is enough here: every property is a value type or an immutable
            // string.
            return (ParticlePattern)MemberwiseClone();
        }
    }

    /// <summary>A particle alive in a ParticleSystem.</summary>
    public class Particle
    {
        /// <summary>
        /// Cleared when the particle expires and goes back to the pool.
        /// </summary>
        public bool Active;
        public Vector3 Position;
        public Vector3 Speed;
        public float TimeAlive;
        /// <summary>
        /// Taken from the pattern or the instance's override range; zero or less means the particle
        /// never expires.
        /// </summary>
        public float TimeLimit;
        public ParticleInstance Instance;
        public ParticlePattern Pattern;
        public Types.AnglePair InitialAngle;
        public Vector3 InitialOffset;
        public Vector3 InitialRawSpawnOffset;
        /// <summary>
        /// Null when the pattern has no animation path; such particles still move but are not
        /// drawn.
        /// </summary>
        public Animations.Animator2d Animator;
    }
}
