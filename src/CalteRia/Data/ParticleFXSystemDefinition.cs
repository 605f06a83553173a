/*
 * Describes a particle effect to spawn as a particle path with a time limit and a delay. It can be
 * serialized, copied and cloned, and it counts as valid only when the path is neither null nor
 * empty.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Attributes;

namespace CalteRia.Data
{
    [Serializable]
	[SyrirenSerializable]
	public class ParticleFXSystemDefinition : ICloneable
	{
		[ParticlePath]
		public string Path { get; set; } = "";
		public float TimeLimit { get; set; }
		public float Delay { get; set; }

		public ParticleFXSystemDefinition() { }

		public ParticleFXSystemDefinition(string path, float timeLimit, float delay)
		{
			Path = path;
			TimeLimit = timeLimit;
			Delay = delay;
		}

		public ParticleFXSystemDefinition(ParticleFXSystemDefinition other)
		{
			Path = other.Path;
			TimeLimit = other.TimeLimit;
			Delay = other.Delay;
		}

		public object Clone()
		{
			// A shallow copy is enough because the only fields are one string and two floats.
			return MemberwiseClone();
		}

        [Browsable(false)]
        [XmlIgnore]
        public bool IsValid => !string.IsNullOrEmpty(Path);
    }
}
