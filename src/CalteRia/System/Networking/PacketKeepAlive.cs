/*
 * Carries no body, and sets its base-class request delay to 5 seconds.
 */
using System.IO;

namespace CalteRia.System.Networking
{
	public class PacketKeepAlive : PacketBase
	{
		protected override float DelayNextRequestTime => 5.0f;
		public override bool Read(BinaryReader packetReader)
		{
			return true;
		}
	}
}
