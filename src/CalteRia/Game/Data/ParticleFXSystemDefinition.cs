using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Syriren.Editor;
using Syriren.System.Utilities;

namespace CalteRia.Game.Data
{
    [Serializable]
    [SyrirenSerializable]
    public class ParticleFXSystemDefinition
    {
        [ParticlePath]
        public string Path { get; set; } = "";
        /// <summary>
        /// If greater than 0, limits the effect from staying longer than a specified time. Effect is stopped, if the limit is reached.
        /// </summary>
        public float TimeLimit { get; set; }
        /// <summary>
        /// If greater than 0, adds a delay (in seconds) before the effect is played.
        /// </summary>
        public float Delay { get; set; }
        /// <summary>
        /// Parameterless constructor for the XML serializer.
        /// </summary>
        public ParticleFXSystemDefinition() { }
        public ParticleFXSystemDefinition(string path, float timeLimit, float delay)
        {
            Path = path;
            TimeLimit = timeLimit;
            Delay = delay;
        }
        /// <summary>
        /// Copies all three values. The only reference is an immutable string, so the copy shares
        /// nothing that can change.
        /// </summary>
        public ParticleFXSystemDefinition(ParticleFXSystemDefinition other)
        {
            Path = other.Path;
            TimeLimit = other.TimeLimit;
            Delay = other.Delay;
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                // A null or empty path means there is no effect, whatever TimeLimit and Delay
                // hold.
                return !String.IsNullOrEmpty(Path);
            }
        }
    }
}
