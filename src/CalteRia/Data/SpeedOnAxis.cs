/*
 * Describes one axis of motion as a speed, a per-frame acceleration and a cap on the speed's
 * magnitude, with a binary reader-writer for it. SpeedOnAxisReadWriter links itself to the struct
 * through its assembly-qualified type name. It writes the three floats in field order after
 * whatever the base writes, and reads them back in the same order to build a new value.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using CalteRia.BinaryContent;
using CalteRia.Helper;
using CalteRia.Attributes;
using CalteRia.Context;

namespace CalteRia.Data
{
    [Serializable]
    [SyrirenSerializable]
	public struct SpeedOnAxis : ICloneable
	{
		/// <summary>
		/// The current speed on this axis.
		/// </summary>
        public float Speed;

		/// <summary>
		/// How much to increase the Speed by each frame.
		/// </summary>
		public float Acceleration;

		/// <summary>
		/// An absolute limit for the magnitude of Speed.
		/// (The maximum positive and negative speeds.)
		/// </summary>
		public float MaxSpeed;

		public SpeedOnAxis(float speed, float acceleration, float maxspeed)
		{
			Speed = speed;
			Acceleration = acceleration;
			MaxSpeed = maxspeed;
		}

		public SpeedOnAxis(SpeedOnAxis other)
		{
			Speed = other.Speed;
			Acceleration = other.Acceleration;
			MaxSpeed = other.MaxSpeed;
		}

		[Browsable(false)]
		[XmlIgnore]
		public bool IsEmpty => Speed == 0 && Acceleration == 0 && MaxSpeed == 0;

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return $"Speed={Speed} Acceleration={Acceleration} MaxSpeed={MaxSpeed}";
		}
    }

	public class SpeedOnAxisReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(SpeedOnAxis).AssemblyQualifiedName;
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// The base Read must run first to consume what the base Write emitted, so the floats
			// line up. Reordering any of the three reads or writes would swap the fields in stored
			// data.
			base.Read(reader, ref obj);
			float speed = reader.ReadSingle();
			float acceleration = reader.ReadSingle();
			float maxSpeed = reader.ReadSingle();
			// obj is replaced by a newly boxed struct rather than updated in place.
			obj = new SpeedOnAxis(speed, acceleration, maxSpeed);
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
            // The unboxing cast throws when obj is not a SpeedOnAxis.
            SpeedOnAxis speed = (SpeedOnAxis)obj;
            writer.Write(speed.Speed);
            writer.Write(speed.Acceleration);
            writer.Write(speed.MaxSpeed);
		}
	}
}
