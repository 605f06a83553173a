/*
 * Holds one emitter pattern's settings (name, stop flag, start delay, looping) and its ordered
 * list of particle instances, with a factory for a starting pattern in the editor and a clone that
 * gives the copy its own list.
 */
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Graphics
{
    [CalteRia.Attributes.SyrirenSerializable]
    public class ParticleEmitterPattern
    {
        private const string CATEGORY_GENERAL = "1. General";

        /// <summary>
        /// Name of the Emitter Pattern.
        /// </summary>
        [Category(CATEGORY_GENERAL)]
        [DisplayName("▲Name")]
        [Description("Name of this emitter pattern.")]
        public string Name { get; set; } = "";

        /// <summary>
        /// Whether or not to stop any further emissions.
        /// </summary>
        [Category(CATEGORY_GENERAL)]
        [Description("Disable this instance? (stops all instances of this pattern entirely)")]
        public bool Stopped { get; set; }

        /// <summary>
        /// Delay before the emitter patterns start.
        /// </summary>
        [Category(CATEGORY_GENERAL)]
        [Description("Delay before the emitter starts")]
        public float EmitterClassDelay { get; set; }
        /// <summary>
        /// Whether or not to loop the emitter.
        /// </summary>
        [Category(CATEGORY_GENERAL)]
        [Description("Whether or not to loop the emitter")]
        public bool Looping { get; set; } = true;

        [Browsable(false)]
        public List<ParticleInstance> ParticleInstances { get; set; } = new List<ParticleInstance>();

        /// <summary>
        /// Gives the new pattern a single default particle instance, so it has one entry to emit
        /// from and keeps the looping default of true.
        /// </summary>
        public static ParticleEmitterPattern CreateEditorDefault(string name)
        {
            return new ParticleEmitterPattern
            {
                Name = name,
                ParticleInstances = new List<ParticleInstance>
                {
                    new ParticleInstance()
                }
            };
        }

        public ParticleEmitterPattern Clone()
        {
            // MemberwiseClone copies the value settings but leaves the copy pointing at the same
            // list object, so the list is rebuilt below.
            var copy = (ParticleEmitterPattern)this.MemberwiseClone();

            var list = new List<ParticleInstance>();
            foreach (var item in ParticleInstances)
            {
                // Each element is copied through its own Clone, so the copy's list holds new
                // instance objects in the same order.
                list.Add(item.Clone());
            }
            copy.ParticleInstances = list;

            return copy;
        }
    }
}
