/*
 * Holds the editable settings for one emitter entry of a particle system project: which pattern it
 * spawns, spawn timing and placement, motion and bounce ranges, render options and lifetime
 * overrides. The System.ComponentModel attributes control how a property grid groups, names and
 * describes each setting. XmlIgnore keeps the runtime-only members out of XML serialization. These
 * are the target position, the owning project and the display label. ItemLabel builds a readable
 * name by looking PatternID up in the owning project, and Clone makes an independent copy for
 * duplicating an entry.
 */
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Types;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics
{
    /// <summary>
    /// The public read-write properties form the saved settings, apart from the three marked
    /// XmlIgnore further down, which are only meaningful while the project is loaded.
    /// </summary>
    [Attributes.SyrirenSerializable]
    public class ParticleInstance
    {
        /// <summary>
        /// Each category name starts with a number because the property grid sorts categories
        /// alphabetically by default. The prefix makes the groups appear as Instance, Spawn,
        /// Lifetime, Motion, Render regardless of the words that follow.
        /// </summary>
        private const string CATEGORY_INSTANCE = "1. Instance";
        private const string CATEGORY_SPAWN = "2. Spawn";
        private const string CATEGORY_LIFETIME = "3. Lifetime";
        private const string CATEGORY_MOTION = "4. Motion";
        private const string CATEGORY_RENDER = "5. Render";

        /// <summary>
        /// PatternID is used as an index into Project.ParticlePatterns, as ItemLabel shows. A value
        /// outside that list is still allowed here and only affects how the label is built.
        /// </summary>
        [Category(CATEGORY_INSTANCE)]
        [DisplayName("▲Pattern")]
        [Description("Pattern associated with this particle instance")]
        public int PatternID { get; set; }

        [Category(CATEGORY_INSTANCE)]
        [Description("Disable this instance? (stops instance entirely)")]
        public bool Disabled { get; set; }

        [Category(CATEGORY_INSTANCE)]
        [Description("Hide this instance? (still plays but not drawn)")]
        public bool Hidden { get; set; }

        [Category(CATEGORY_SPAWN), Description("Delay to apply to this instance")]
        public float ParticleInstanceDelay { get; set; }

        /// <summary>
        /// Both interval bounds default to 0.5, so a new instance starts with the range collapsed
        /// to a single value until one bound is edited.
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Minimum interval to spawn the next particle")]
        public float SpawnIntervalMin { get; set; } = 0.5F;

        [Category(CATEGORY_SPAWN), Description("Maximum interval to spawn the next particle")]
        public float SpawnIntervalMax { get; set; } = 0.5F;

        /// <summary>
        /// Defaults to 1.0 rather than the float default of zero, so a fresh instance starts at
        /// full chance instead of none.
        /// </summary>
        [Category(CATEGORY_SPAWN), Description("Change to spawn this particle")]
        public float SpawnChance { get; set; } = 1.0F;

        [Category(CATEGORY_SPAWN), Description("Spawn offset from the emitter")]
        public Vector3 Offset { get; set; }

        [Category(CATEGORY_SPAWN), Description("Amount of pixels to move the instance after it spawns each particle.")]
        public Vector3 OffsetStep { get; set; }

        [Category(CATEGORY_SPAWN), DisplayName("AttachParticleToSystem")]
        [Description("Keep attached to particle system?")]
        public bool AttachToSystem { get; set; }

        [Category(CATEGORY_SPAWN), Description("Keep spawn point attached to particle system?")]
        public bool AttachSpawnPointToSystem { get; set; }

        [Category(CATEGORY_SPAWN), Description("Shape of the spawn interval")]
        public SpawnShapes SpawnShape { get; set; }

        [Category(CATEGORY_MOTION), Description("Base angle (in degrees) to spawn this particle")]
        public AnglePair Angle { get; set; } = AnglePair.Zero;

        [Category(CATEGORY_MOTION), Description("Minimum angle +/- offset (in degrees) to spawn this particle")]
        public AnglePair AngleSpreadMin { get; set; } = AnglePair.Zero;

        /// <summary>
        /// The maximum spread defaults to a pair built from 360 and 0 against a zero minimum,
        /// giving a new instance the widest spread range for its first component.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Maximum angle +/- offset (in degrees) to spawn this particle")]
        public AnglePair AngleSpreadMax { get; set; } = new AnglePair(360, 0);

        [Category(CATEGORY_MOTION), Description("Required scattering (in degrees) between next selected angle and previous one")]
        public AnglePair AngleScatter { get; set; } = AnglePair.Zero;

        [Category(CATEGORY_SPAWN), Description("Range of the spawn from the center")]
        public Vector3 SpawnRangeMax { get; set; }

        [Category(CATEGORY_SPAWN), Description("Minimum range to spawn from the center")]
        public Vector3 SpawnRangeMin { get; set; }

        [Category(CATEGORY_SPAWN), Description("Minimum scatter amount between each spawn (if possible).")]
        public Vector3 SpawnScatter { get; set; }

        [Category(CATEGORY_SPAWN), Description("Maximum number of times to spawn particles from this instance. (0 = infinite)")]
        public int SpawnMaxLoops { get; set; } = 0;

        [Category(CATEGORY_SPAWN), Description("Number of extra particles to spawn per emit.")]
        public int SpawnExtraParticlesPerEmit { get; set; }

        /// <summary>
        /// Defaults to a pair built from 10 and 0, so extra particles per emit start with a small
        /// nonzero spread rather than none.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Angle +/- offset (in degrees) for extra emits")]
        public AnglePair AngleSpreadPerExtraParticle { get; set; } = new AnglePair(10, 0);

        [Category(CATEGORY_MOTION), Description("Minimum speed ratio")]
        public float SpeedRatioMin { get; set; } = 1;

        [Category(CATEGORY_MOTION), Description("Minimum speed ratio")]
        public float SpeedRatioMax { get; set; } = 1;

        [Category(CATEGORY_MOTION), Description("Target offset to angle toward")]
        public Vector3 TargetOffset { get; set; } = Vector3.Zero;

        [Category(CATEGORY_MOTION), Description("Whether to respect the target point or not")]
        public bool TargetEnabled { get; set; }

        /// <summary>
        /// A new RenderPriorityID is created for every instance, so Priority starts non-null. The
        /// public setter can still assign null, which is why Clone checks it.
        /// </summary>
        [Category(CATEGORY_RENDER), Description("Priority of the particle")]
        public RenderPriorityID Priority { get; set; } = new RenderPriorityID();

        [Category(CATEGORY_RENDER), Description("Rotation angle (in degrees)")]
        public float RotationAngle { get; set; }

        [Category(CATEGORY_RENDER), Description("Minimum rotation delay")]
        public float RotationDelayMin { get; set; }

        [Category(CATEGORY_RENDER), Description("Maximum rotation delay")]
        public float RotationDelayMax { get; set; } = 0.5F;

        [Category(CATEGORY_RENDER), Description("Rotation clockwise? (false = counter-clockwise)")]
        public bool RotationClockwise { get; set; } = true;

        [Category(CATEGORY_RENDER), Description("Flip horizontally?")]
        public bool HorizontalFlipped { get; set; }

        [Category(CATEGORY_RENDER), Description("Flip vertically?")]
        public bool VerticalFlipped { get; set; }

        [Category(CATEGORY_LIFETIME), Description("Override the timelimit used by particle pattern?")]
        public bool TimeLimitOverrideEnabled { get; set; }

        [Category(CATEGORY_LIFETIME), Description("Time limit minimum, to use if the time limit override is enabled")]
        public float TimeLimitOverrideMin { get; set; }

        [Category(CATEGORY_LIFETIME), Description("Time limit maximum, to use if the time limit override is enabled")]
        public float TimeLimitOverrideMax { get; set; }

        [Category(CATEGORY_MOTION), Description("Can this bounce on the ground?")]
        public bool BounceEnabled { get; set; }

        /// <summary>
        /// The bounce limit range defaults to 1 through 3 and the speed ratio pairs below also
        /// start as real ranges, though they only matter when BounceEnabled is set.
        /// </summary>
        [Category(CATEGORY_MOTION), Description("Minimum bounce limit")]
        public int BounceLimitMin { get; set; } = 1;

        [Category(CATEGORY_MOTION), Description("Maximum bounce limit")]
        public int BounceLimitMax { get; set; } = 3;

        [Category(CATEGORY_MOTION), Description("Minimum speed ratio to scale surface speed by when bouncing.")]
        public float BounceSurfaceSpeedRatioMin { get; set; } = 1.15F;

        [Category(CATEGORY_MOTION), Description("Maximum speed ratio to scale surface speed by when bouncing.")]
        public float BounceSurfaceSpeedRatioMax { get; set; } = 1.35F;

        [Category(CATEGORY_MOTION), Description("Minimum speed ratio to scale surface speed by when bouncing.")]
        public float BouncePerpendicularSpeedRatioMin { get; set; } = 0.7F;

        [Category(CATEGORY_MOTION), Description("Maximum speed ratio to scale surface speed by when bouncing.")]
        public float BouncePerpendicularSpeedRatioMax { get; set; } = 0.8F;

        /// <summary>
        /// Runtime-only target point, hidden from the grid and not written to XML. It starts at
        /// Vector3.Zero and keeps its default on a deserialized instance.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Vector3 TargetWorldPosition { get; set; } = Vector3.Zero;

        /// <summary>
        /// Back-reference to the owning project, excluded from XML so the serializer leaves it null
        /// on load until code assigns it. ItemLabel tolerates that null.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public ParticleSystemProject Project { get; set; }

        [Browsable(false)]
        [XmlIgnore]
        public string ItemLabel 
        {
            get
            {
                // The name lookup runs only when a project is set and PatternID is within 0 to
                // Count-1, so an out-of-range index never throws. For example, with PatternID 1
                // and a project whose second pattern is named Spark, the label reads "Particle
                // Spark (0, 16, 0) at (90, 0) degrees". With no project or PatternID -1, the raw
                // number replaces the name.
                return $"Particle {(Project != null && PatternID >= 0 && PatternID < Project.ParticlePatterns.Count ? Project.ParticlePatterns[PatternID].Name : PatternID.ToString())} ({Offset.X}, {Offset.Y}, {Offset.Z}) at ({Angle.Direction}, {Angle.Tilt}) degrees";
            } 
        }

        /// <summary>
        /// Returns a new instance with every setting copied. Value-type members such as the Vector3
        /// offsets, floats and flags are duplicated, so changing them on the copy leaves this
        /// instance unchanged.
        /// </summary>
        public ParticleInstance Clone()
        {
            // MemberwiseClone is shallow: Project is a class-typed property whose reference the
            // copy shares. Priority gets its own copy of the ID, so each entry has its own.
            // AnglePair is shallow-copied.
            var copy = (ParticleInstance)MemberwiseClone();
            // A null Priority is left null in the copy rather than replaced.
            if (Priority != null)
                copy.Priority = new RenderPriorityID(Priority.ID);
            return copy;
        }

        /// <summary>
        /// Chosen through SpawnShape. Since that property has no initializer, a new or unset
        /// instance gets Sphere, the zero-valued first member.
        /// </summary>
        public enum SpawnShapes
        {
            Sphere,
            Rectangle
        }
    }
}
