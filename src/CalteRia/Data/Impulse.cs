/*
 * A serializable value pairing a speed with a deceleration. It counts as empty only when both are
 * exactly zero.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Attributes;

namespace CalteRia.Data
{
    [Serializable]
    [SyrirenSerializable]
	public struct Impulse : ICloneable
	{
		public float Speed;

		public float Deceleration;

		public Impulse(float speed, float deceleration)
		{
			Speed = speed;
			Deceleration = deceleration;
		}

		public Impulse(Impulse other)
		{
			Speed = other.Speed;
			Deceleration = other.Deceleration;
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool IsEmpty => Speed == 0 && Deceleration == 0;

		/// <summary>
		/// MemberwiseClone on a struct returns a boxed copy of both fields.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return $"Speed={Speed} Deceleration={Deceleration}";
		}
    }
}
