using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CalteRia.Networking
{
    /// <summary>
    /// Measures the time a packet takes to go to another player and back: a request carries the
    /// time it was sent, the receiver sends it back as a reply.
    /// </summary>
    public class PacketPing : PacketBase
    {
        public enum PingType : byte
        {
            Request,
            Reply
        }

        /// <summary>A round trip slower than this counts as slow.</summary>
        public const int SLOW_PING_MS = 250;

        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static readonly Queue<KeyValuePair<NetworkUserInfo, long>> _replies = new Queue<KeyValuePair<NetworkUserInfo, long>>();

        /// <summary>The last round trip measured, in milliseconds.</summary>
        public static int PingMS { get; private set; }

        /// <summary>How many slow round trips were measured since the lag icon last checked.</summary>
        public static int SlowPingCount { get; set; }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            if (data is KeyValuePair<PingType, long> reply)
            {
                packetWriter.Write((byte)reply.Key);
                packetWriter.Write(reply.Value);
            }
            else
            {
                packetWriter.Write((byte)PingType.Request);
                packetWriter.Write(_clock.ElapsedMilliseconds);
            }
        }

        public override bool Read(BinaryReader packetReader)
        {
            PingType type = (PingType)packetReader.ReadByte();
            long sent = packetReader.ReadInt64();
            if (type == PingType.Request)
            {
                lock (_replies)
                    _replies.Enqueue(new KeyValuePair<NetworkUserInfo, long>(NetworkManagerBase.Singleton.CurrentSender, sent));
            }
            else
            {
                PingMS = (int)(_clock.ElapsedMilliseconds - sent);
                NetworkManagerBase.Singleton.CurrentSender.Ping = PingMS;
                if (PingMS > SLOW_PING_MS)
                    SlowPingCount++;
            }
            return true;
        }

        /// <summary>Sends the replies to the requests received.</summary>
        public static void ParseQueue()
        {
            lock (_replies)
            {
                while (_replies.Count > 0)
                {
                    var request = _replies.Dequeue();
                    NetworkManagerBase.Singleton.PacketMan.Write(PacketType.Ping, new KeyValuePair<PingType, long>(PingType.Reply, request.Value), false, request.Key);
                }
            }
        }

        public static void Reset()
        {
            PingMS = 0;
            SlowPingCount = 0;
            lock (_replies)
                _replies.Clear();
        }
    }
}
