/*
 * Sends captured voice data from the Steam user API: a size followed by the compressed bytes. Read
 * takes no bytes and reports success.
 */
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Player;
using Steamworks;

namespace CalteRia.Networking;

public class PacketVoiceChat : PacketBase
{
  private const int BUFFER_SIZE = 2048;
  public const int DECOMPRESED_BUFFER_SIZE = 8192;

  byte[] m_buffer = new byte[BUFFER_SIZE];
  byte[] m_bufferDecompressed = new byte[DECOMPRESED_BUFFER_SIZE];

  /// <summary>
  /// True only when Steam reports voice available and returns an OK result.
  /// </summary>
  public static bool HasVoiceToSend
  {
    get
    {
      uint availableVoice = 0;
      EVoiceResult getVoiceResult = SteamUser.GetAvailableVoice(out availableVoice);
      if (availableVoice > 0 && getVoiceResult == EVoiceResult.k_EVoiceResultOK)
      {
        return true;
      }

      return false;
    }
  }

  public override void Write(BinaryWriter i_packetWriter, object i_data)
  {
    base.Write(i_packetWriter, i_data);

    uint compressedSize = 0;
    // GetVoice fills at most the 2048 bytes of m_buffer. The reported compressed size decides how
    // many of those bytes are written.
    SteamUser.GetVoice(true, m_buffer, (uint)m_buffer.Length, out compressedSize);

    i_packetWriter.Write(compressedSize);
    i_packetWriter.Write(m_buffer, 0, (int)compressedSize);
  }

  public override bool Read(BinaryReader i_packetReader)
  {
    return true;
  }
}
