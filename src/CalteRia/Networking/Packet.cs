/*
 * Pairs a user with a byte payload and a size field.
 */
namespace CalteRia.Networking;

public class Packet
{
  public NetworkUserInfo User { get; set; }
  public int Size;
  public byte[] Payload;

}
