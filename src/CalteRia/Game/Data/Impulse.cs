using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Game.Data;
using Syriren.System.Utilities;

namespace CalteRia.Game.Data
{
    // class for an impulse (an initial speed with a goal speed [0]
    /// <summary>
    /// Information of a speed with deceleration, where the object will be reduced to a stop. Used for physics and gameplay related information.
    /// </summary>
    [Serializable]
    [SyrirenSerializable]
    public class Impulse
    {
        /// <summary>
        /// The initial speed of the object.
        /// </summary>
        public float Speed { get; set; }
        /// <summary>
        /// The negative acceleration applied to the speed.
        /// </summary>
        public float Deceleration { get; set; }
        /// <summary>
        /// Creates an empty impulse.
        /// </summary>
        public Impulse() { }
        /// <summary>
        /// Creates an impulse with predefined values.
        /// </summary>
        /// <param name="speed"><inheritdoc cref="Speed"/></param>
        /// <param name="deceleration"><inheritdoc cref="Deceleration"/></param>
        public Impulse(float speed, float deceleration)
        {
            Speed = speed;
            Deceleration = deceleration;
        }
        /// <summary>
        /// Creates an impulse, copying the properties from another impulse.
        /// </summary>
        /// <param name="other">The other impulse to copy from.</param>
        public Impulse(Impulse other)
        {
            // Copies both values, so later changes to the source impulse do not affect this one.
            Speed = other.Speed;
            Deceleration = other.Deceleration;
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                // Exact float comparison: this is true only when both values are exactly zero, as
                // in a default-constructed impulse. Tiny non-zero values count as not empty.
                return Speed == 0.0f && Deceleration == 0.0f;
            }
        }
    }
}
