/*
 * Gathers outgoing packets for one destination, either shared or a single user, into send-sized
 * memory streams. Each packet is first written through Writer into its own scratch stream.
 * SubmitPacket then appends those bytes to the last stream in UsedPacketStreams, and starts a new
 * stream, reused from FreePacketStreams when one is free, once the current stream would reach 1100
 * bytes. Reset moves every used stream back to the free list and empties the scratch stream, so
 * the expected cycle is write, submit, read UsedPacketStreams to send, then Reset. InUseMutex
 * guards the used list and writer, and PacketManager locks it around each write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalteRia.System.Helper;
using Syriren.System.Utilities;

namespace CalteRia.System.Networking
{
	/// <summary>
	/// This class holds the memory streams for packets being written and send.
	/// </summary>
	public class PacketData
	{
		public object InUseMutex = new object();
		public bool Reliable { get; }

		public BinaryWriter Writer { get; }

		public NetworkUserInfo User { get; }

		public const int PACKET_SPLIT_MAX_SIZE = 1100;

		public void SubmitPacket()
		{
			Assert.Throw(Writer is SyrirenBinaryWriter, "Writer is not SyrirenBinaryWriter");
			// In log mode the staged bytes are dumped as hex. Reading every byte leaves the
			// position at the stream length, and that position is used below as the packet size.
			if (SyrirenBinaryReadWrite.LogMode)
			{
				StringBuilder sb = new StringBuilder();
				Writer.Seek(0, SeekOrigin.Begin);
				for (int i = 0; i < Writer.BaseStream.Length; i++)
				{
					sb.Append(Writer.BaseStream.ReadByte().ToString("X2") + " ");
				}
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITE] Submit: {0} size={1}", sb, Writer.BaseStream.Length));
			}

			MemoryStream ourOldStream = (MemoryStream) Writer.BaseStream;
			// If nothing was written since the last submit, the call does nothing.
			if (ourOldStream.Position == 0)
			{
				return;
			}
			MemoryStream dst = CurrentPacketStream;

			// A new stream is needed when none is in use yet or when appending would reach the
			// limit. For example, a stream holding 1000 bytes plus a 100-byte packet gives 1100 >=
			// 1100, so the packet starts a new stream.
			if (dst == null || ShouldSplitPacket(dst, ourOldStream.Position))
			{
				dst = FreePacketStreams.Count > 0
					? FreePacketStreams.PopBack()
					: new MemoryStream(PACKET_SPLIT_MAX_SIZE);

				// A recycled stream may still hold bytes from an earlier send, so it is rewound
				// and truncated before use.
				dst.Position = 0;
				dst.SetLength(0);
				lock (InUseMutex)
				{
					UsedPacketStreams.Add(dst);
				}
				// A single packet of 1100 bytes or more cannot fit even in a fresh stream, so it
				// trips the assertion.
				if (ourOldStream.Position >= PACKET_SPLIT_MAX_SIZE)
				{
					Assert.Throw(false, "Huge packet submitted (should fit in {0} bytes, but got {1})", PACKET_SPLIT_MAX_SIZE, ourOldStream.Position);
				}
			}

			// The whole staged packet is appended to the destination stream, and then the scratch
			// stream is emptied for the next packet.
			ourOldStream.WriteTo(dst);
			Writer.Seek(0, SeekOrigin.Begin);
			ourOldStream.SetLength(0);
		}

		/// <summary>
		/// This is the stream currently being filled. It is null before the first submit after
		/// construction or Reset.
		/// </summary>
		MemoryStream CurrentPacketStream => UsedPacketStreams.LastOrDefault();
		public bool Used => UsedPacketStreams.Count > 0;

		/// <summary>
		/// Streams are recycled rather than discarded, so later SubmitPacket calls reuse their
		/// capacity.
		/// </summary>
		public void Reset()
		{
			foreach (var s in UsedPacketStreams)
			{
				FreePacketStreams.Add(s);
			}

			lock (InUseMutex)
			{
				UsedPacketStreams.Clear();
				Writer.Seek(0, SeekOrigin.Begin);
				((MemoryStream) Writer.BaseStream).SetLength(0);
			}
		}

		public List<MemoryStream> FreePacketStreams { get; }

		public List<MemoryStream> UsedPacketStreams { get; }

		//Used by the Network Manager
		public static bool ShouldSplitPacket(MemoryStream stream, long lengthToAdd)
		{
			// The stream's position is treated as its current fill level.
			return stream.Position + lengthToAdd >= PACKET_SPLIT_MAX_SIZE;
		}

		public PacketData(bool reliable, NetworkUserInfo user)
		{
			Reliable = reliable;
			// The writer owns a separate, growable scratch stream in which each packet is staged
			// before SubmitPacket copies it.
			Writer = new SyrirenBinaryWriter(new MemoryStream());
			User = user;
			FreePacketStreams = new List<MemoryStream>();
			UsedPacketStreams = new List<MemoryStream>();

		}
	}
}
