/*
 * Buffers outgoing packets for one channel, which is either reliable or not and either shared or
 * for a single user. Each packet is encoded into Writer. SubmitPacket then appends it to the last
 * stream in UsedPacketStreams, and opens a new stream when the packet would not fit. Reset moves
 * every used stream to FreePacketStreams so that later submits can reuse them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalteRia.Helper;
using CalteRia.Utilities;

namespace CalteRia.Networking;

public class PacketData
{
  /// <summary>
  /// Locked around changes to UsedPacketStreams. PacketManager.Write also holds it while it encodes
  /// into Writer.
  /// </summary>
  public readonly object InUseMutex = new object();

  public const int PACKET_SPLIT_MAX_SIZE = 1100;

  public bool Reliable { get; }
  public BinaryWriter Writer { get; }
  public NetworkUserInfo User { get; }

  public List<MemoryStream> FreePacketStreams { get; }
  public List<MemoryStream> UsedPacketStreams { get; }

  /// <summary>
  /// This is null until a packet has been submitted, or after Reset.
  /// </summary>
  private MemoryStream CurrentPacketStream => UsedPacketStreams.LastOrDefault();

  public bool Used => UsedPacketStreams.Count > 0;

  public PacketData(bool reliable, NetworkUserInfo user)
  {
    Reliable = reliable;
    Writer = new SyrirenBinaryWriter(new MemoryStream());
    User = user;
    
    FreePacketStreams = new List<MemoryStream>();
    UsedPacketStreams = new List<MemoryStream>();
  }

  /// <summary>
  /// A stream at position 1000 that would take 100 more bytes reaches 1100, so the packet starts a
  /// new stream; with 99 more bytes it stays.
  /// </summary>
  public static bool ShouldSplitPacket(MemoryStream stream, long lengthToAdd)
  {
    return stream.Position + lengthToAdd >= PACKET_SPLIT_MAX_SIZE;
  }

  public void SubmitPacket()
  {
    Assert.Throw(Writer is SyrirenBinaryWriter, "Writer is not SyrirenBinaryWriter");
    
    // The dump reads through the whole stream and leaves the position at its end, so the Position
    // check below still sees the full packet size.
    if (SyrirenBinaryReadWrite.LogMode)
    {
      StringBuilder s = new StringBuilder();
      Writer.Seek(0, SeekOrigin.Begin);
      for (int i = 0; i < Writer.BaseStream.Length; i++)
      {
        s.Append(Writer.BaseStream.ReadByte().ToString("X2") + " ");
      }
      SyrirenBinaryReadWrite.Log.Debug($"[WRITE] Submit: {s} size={Writer.BaseStream.Length}");
    }

    MemoryStream writerStream = (MemoryStream)Writer.BaseStream;
    
    // Nothing to send
    if (writerStream.Position == 0) return;

    MemoryStream packetStream = CurrentPacketStream;

    // Splitting large packets to be sent in multiple payloads
    if (packetStream == null || ShouldSplitPacket(packetStream, writerStream.Position))
    {
      // A stream taken from FreePacketStreams is emptied before use, because it still holds data
      // from before the last Reset.
      packetStream = FreePacketStreams.Count > 0 ? Helpers.PopBack(FreePacketStreams) : new MemoryStream(PACKET_SPLIT_MAX_SIZE);
      packetStream.Position = 0;
      packetStream.SetLength(0);
      lock (InUseMutex)
      {
        UsedPacketStreams.Add(packetStream);
      }

      // A new stream is already open at this point, so a packet of 1100 bytes or more can only be
      // caught here.
      if (writerStream.Position >= PACKET_SPLIT_MAX_SIZE)
      {
        Assert.Throw(false, "Huge packet submitted (should fit in {0} bytes, but got {1})", PACKET_SPLIT_MAX_SIZE, writerStream.Position);
      }
    }

    writerStream.WriteTo(packetStream);
    
    // Reset values for next time
    Writer.Seek(0, SeekOrigin.Begin);
    // This empties Writer so that the next packet starts at byte 0.
    writerStream.SetLength(0);
  }

  public void Reset()
  {
    // The streams are kept for reuse and not freed; the lock below covers only the clearing and
    // the rewinding of Writer.
    foreach(var stream in UsedPacketStreams)
    {
      FreePacketStreams.Add(stream);
    }

    lock (InUseMutex)
    {
      UsedPacketStreams.Clear();
      Writer.Seek(0, SeekOrigin.Begin);
      ((MemoryStream)Writer.BaseStream).SetLength(0);
    }
  }
}
