/*
 * Extra type code whose only member, ByteArray, is byte.MaxValue, 255.
 */
namespace CalteRia.Networking
{
    public enum TypeCodeEx
    {
        ByteArray = byte.MaxValue
    }
}
