/*
 * Pairs a raw byte payload and its size with a network user.
 */
namespace CalteRia.System.Networking
{
	public class Packet
	{
		public int Size;
		public byte[] Payload;
		public NetworkUserInfo User { get; set; }
	}
}
