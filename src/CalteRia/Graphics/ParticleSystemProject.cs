/*
 * Holds the serializable content of a particle effect: emitter instances, emitter patterns and
 * particle patterns, each kept in its own list. Clone makes a shallow copy of the project, then
 * replaces each list with a new one holding the per-item Clone results, so the two projects do not
 * share lists. CreateEditorDefault builds a starting project with one entry in each list.
 */
using CalteRia.Attributes;
using CalteRia.Types;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Graphics
{
    [SyrirenSerializable]
    public class ParticleSystemProject
    {
        //  Project別、Context管理などは場合によってごっそり変えたくなるかもしれないので別のファイル管理にしておく

        const string CATEGORY_GENERAL = "1. General";

        [Category(CATEGORY_GENERAL)]
        [Description("List of emitters instances")]
        public List<ParticleEmitterInstance> EmitterInstances { get; set; } = new List<ParticleEmitterInstance>();


        [Category(CATEGORY_GENERAL)]
        [Description("List of emitter patterns")]
        public List<ParticleEmitterPattern> EmitterPatterns { get; set; } = new List<ParticleEmitterPattern>();


        [Category(CATEGORY_GENERAL)]
        [Description("List of particle patterns")]
        public List<ParticlePattern> ParticlePatterns { get; set; } = new List<ParticlePattern>();


        public ParticleSystemProject Clone()
        {
            // MemberwiseClone copies every field first; the three lists below are then replaced,
            // because the shallow copy would otherwise share them with the source.
            ParticleSystemProject project = (ParticleSystemProject)MemberwiseClone();


            var instances = EmitterInstances;
            var newInstances = new List<ParticleEmitterInstance>();
            newInstances.Clear();
            // Capacity is matched to the source list, so adding the clones does not make the list
            // regrow.
            newInstances.Capacity = instances.Capacity;
            for (int i = 0; i < instances.Count; i++)
            {
                newInstances.Add(instances[i].Clone());
            }
            project.EmitterInstances = newInstances;

            var epat = EmitterPatterns;
            var newEmitterPattern = new List<ParticleEmitterPattern>();
            newEmitterPattern.Clear();
            newEmitterPattern.Capacity = epat.Capacity;
            for (int i = 0; i < epat.Count; i++)
            {
                newEmitterPattern.Add(epat[i].Clone());
            }
            project.EmitterPatterns = newEmitterPattern;

            var ppat = ParticlePatterns;
            var newParticlePatterns = new List<ParticlePattern>();
            newParticlePatterns.Clear();
            newParticlePatterns.Capacity = ppat.Capacity;
            for (int i = 0; i < ppat.Count; i++)
            {
                newParticlePatterns.Add(ppat[i].Clone());
            }
            project.ParticlePatterns = newParticlePatterns;

            return project;
        }

        /// <summary>
        /// The names passed here become the labels of the first emitter pattern and particle
        /// pattern, and the emitter instance uses its parameterless constructor.
        /// </summary>
        public static ParticleSystemProject CreateEditorDefault()
        {
            return new ParticleSystemProject()
            {
                EmitterInstances = new List<ParticleEmitterInstance>()
                {
                    new ParticleEmitterInstance(),
                },
                EmitterPatterns = new List<ParticleEmitterPattern>()
                {
                    ParticleEmitterPattern.CreateEditorDefault("Emitter Pattern A")
                },
                ParticlePatterns = new List<ParticlePattern>()
                {
                    ParticlePattern.CreateEditorDefault("Particle Pattern A")
                },
            };
        }
    }
}
