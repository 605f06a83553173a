/*
 * Write pulls compressed voice data from Steam into a 2048-byte buffer and sends it as a uint
 * length followed by that many bytes.
 */
using System.IO;
using Steamworks;

namespace CalteRia.System.Networking
{
	public class PacketVoiceChat : PacketBase
	{
		private byte[] m_buffer = new byte[2048];

		private byte[] m_bufferDecompressed = new byte[8192];

		private const int BUFFER_SIZE = 2048;

		public const int DECOMPRESED_BUFFER_SIZE = 8192;

		public static bool HasVoiceToSend
		{
			get
			{
				uint voiceSize = 0;
				EVoiceResult result = SteamUser.GetAvailableVoice(out voiceSize);
				// Voice counts as ready to send only when Steam reports OK and a nonzero size.
				return voiceSize > 0 && result == EVoiceResult.k_EVoiceResultOK;
			}
		}

		public override void Write(BinaryWriter i_packetWriter, object i_data)
		{
			base.Write(i_packetWriter, i_data);

			uint bytesReturned = 0;
			SteamUser.GetVoice(true, m_buffer, (uint) m_buffer.Length, out bytesReturned);
			i_packetWriter.Write(bytesReturned);
			i_packetWriter.Write(m_buffer, 0, (int)bytesReturned);
		}

		public override bool Read(BinaryReader i_packetReader)
		{
			return true;
		}
	}
}
