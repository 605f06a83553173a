/*
 * Extends type codes with ByteArray at 255, well past System.TypeCode's highest value.
 */
namespace CalteRia.System.Networking
{
    public enum TypeCodeEx
    {
        ByteArray = 255
    }
}
