using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics
{
    /// <summary>
    /// An instance of an emitter pattern.
    /// </summary>
    [SyrirenSerializable]
    public class ParticleEmitterInstance
    {
        /// <summary>
        /// The numeric prefixes keep the property grid's alphabetical category sort in this order.
        /// </summary>
        private const string CATEGORY_INSTANCE = "1. Instance";
        private const string CATEGORY_SPAWN = "2. Spawn";
        private const string CATEGORY_CLUSTER = "3. Cluster";

        /// <summary>
        /// ID of the associated pattern.
        /// </summary>
        [Category(CATEGORY_INSTANCE)]
        [DisplayName("▲Pattern")]
        [Description("Pattern associated with this emitter instance")]
        public int PatternID { get; set; }

        /// <summary>
        /// Whether or not to stop adding new particles.
        /// </summary>
        [Category(CATEGORY_INSTANCE)]
        [Description("Disable this instance? (stops instance entirely)")]
        public bool Stopped { get; set; }

        /// <summary>
        /// Offset to spawn from the pattern/system.
        /// </summary>
        [Category(CATEGORY_SPAWN)]
        [Description("Spawn offset from the particle system")]
        public Vector3 Offset { get; set; }

        /// <summary>
        /// Whether or not this instance should follow the master system positioning or be its own.
        /// </summary>
        [Category(CATEGORY_SPAWN)]
        [Description("Keep attached to particle system?")]
        public bool AttachToSystem { get; set; } = true;
        /// <summary>
        /// Emitter instance delay before this instance emits.
        /// </summary>
        [Category(CATEGORY_SPAWN)]
        [Description("Delay before the emitter starts")]
        public float EmitterInstanceDelay { get; set; }

        /// <summary>
        /// Unique-ish ID for this cluster. Only used if needed, a zero value means no cluster.
        /// </summary>
        [Category(CATEGORY_CLUSTER)]
        [Description("Cluster ID. If non-zero, then this instance can be spawned from particles instead.")]
        public int ClusterID { get; set; }

        /// <summary>
        /// Project is neither shown nor serialized. It has to be assigned after loading for
        /// ItemLabel to show pattern names.
        /// </summary>
        [BrowsableAttribute(false)]
        [XmlIgnore]
        public ParticleSystemProject Project { get; set; }

        [BrowsableAttribute(false)]
        [XmlIgnore]
        public string ItemLabel
        {
            get
            {
                // PatternID is treated as an index into Project.EmitterPatterns. When there is no
                // project or the index is out of range, the raw number is shown instead.
                return string.Format("Emitter {0} ({1}, {2}, {3})",
                    (Project != null && PatternID >= 0 && PatternID < Project.EmitterPatterns.Count) ?
                    Project.EmitterPatterns[PatternID].Name : PatternID.ToString(),
                    Offset.X, Offset.Y, Offset.Z
                    );
            }
        }

        /// <summary>
        /// Shallow clone of this instance.
        /// </summary>
        /// <returns></returns>
        public ParticleEmitterInstance Clone()
        {
            // This is a member-by-member copy, so the clone shares the same Project reference.
            return (ParticleEmitterInstance) this.MemberwiseClone();
        }
    }
}
