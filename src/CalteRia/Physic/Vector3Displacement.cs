using System;
using System.IO;
using Microsoft.Xna.Framework;
using NLog;

namespace CalteRia.Physic
{
    /// <summary>
    /// A position moved by a speed on each axis. Each tick the speed goes by Acceleration toward
    /// MaxSpeed (a signed target: gravity is a negative Z acceleration toward a negative Z max),
    /// or, while OverrideDeceleration is set, toward zero by that much per second; then the
    /// position moves by the speed times Factor.
    /// </summary>
    public class Vector3Displacement
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public Vector3Displacement(GameObject2d owner)
        {
            Owner = owner;
        }

        public GameObject2d Owner { get; }
        public bool Enabled { get; set; } = true;
        public Vector3 Position { get; set; }
        public Vector3 Speed { get; set; }
        public Vector3 Acceleration { get; set; }
        public Vector3 MaxSpeed { get; set; }
        public Vector3 AccelerationFactor { get; set; } = Vector3.One;
        public Vector3 MaxSpeedFactor { get; set; } = Vector3.One;
        public Vector3? OverrideDeceleration { get; set; }

        /// <summary>Scales the move (slow motion); the speed itself is kept.</summary>
        public float Factor { get; set; } = 1f;

        public Vector3 LocalSpeedAtLastPacketReceived { get; private set; }
        public Vector3 RemoteSpeedAtLastPacketReceived { get; private set; }
        public Vector3 LocalMaxSpeedAtLastPacketReceived { get; private set; }
        public Vector3 RemoteMaxSpeedAtLastPacketReceived { get; private set; }
        public Vector3 RemoteAccelerationAtLastPacketReceived { get; private set; }

        public void ResetSpeed()
        {
            Speed = Vector3.Zero;
            OverrideDeceleration = null;
        }

        /// <summary>Moves the position; true when it changed.</summary>
        public bool Tick(float deltaTime)
        {
            if (!Enabled)
                return false;
            Vector3 speed = Speed;
            if (OverrideDeceleration != null)
            {
                Vector3 decel = OverrideDeceleration.Value * deltaTime;
                speed = new Vector3(TowardZero(speed.X, decel.X), TowardZero(speed.Y, decel.Y), TowardZero(speed.Z, decel.Z));
            }
            else
            {
                Vector3 accel = Acceleration * AccelerationFactor;
                Vector3 max = MaxSpeed * MaxSpeedFactor;
                speed = new Vector3(Accelerate(speed.X, accel.X, max.X, deltaTime), Accelerate(speed.Y, accel.Y, max.Y, deltaTime), Accelerate(speed.Z, accel.Z, max.Z, deltaTime));
            }
            Speed = speed;
            Vector3 move = speed * deltaTime * Factor;
            Position += move;
            return move != Vector3.Zero;
        }

        private static float TowardZero(float value, float amount)
        {
            return value > 0 ? Math.Max(0, value - amount) : Math.Min(0, value + amount);
        }

        private static float Accelerate(float speed, float acceleration, float max, float deltaTime)
        {
            if (acceleration == 0)
                return speed;
            speed += acceleration * deltaTime;
            if ((acceleration > 0 && speed > max) || (acceleration < 0 && speed < max))
                speed = max;
            return speed;
        }

        public void WritePacket(BinaryWriter writer)
        {
            writer.Write(Position);
            writer.Write(Speed);
            writer.Write(MaxSpeed * MaxSpeedFactor);
            writer.Write(Acceleration * AccelerationFactor);
        }

        /// <summary>Takes the sender's state, keeping the local one it replaces for the blend.</summary>
        public void ReadPacket(BinaryReader reader)
        {
            LocalSpeedAtLastPacketReceived = Speed;
            LocalMaxSpeedAtLastPacketReceived = MaxSpeed * MaxSpeedFactor;
            Position = NetworkHelper.ReadVector3(reader);
            RemoteSpeedAtLastPacketReceived = NetworkHelper.ReadVector3(reader);
            RemoteMaxSpeedAtLastPacketReceived = NetworkHelper.ReadVector3(reader);
            RemoteAccelerationAtLastPacketReceived = NetworkHelper.ReadVector3(reader);
            Speed = RemoteSpeedAtLastPacketReceived;
        }

        public void LogDump()
        {
            _log.Info("{0}: position {1} speed {2} acceleration {3} max {4}", Owner?.Name, Position, Speed, Acceleration, MaxSpeed);
        }
    }
}
