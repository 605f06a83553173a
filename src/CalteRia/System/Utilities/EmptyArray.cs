/*
 * Holds one shared zero-length array for each element type.
 */
namespace CalteRia.System.Utilities
{
    public class EmptyArray<T>
    {
        private static T[] _value = new T[0];
        public static T[] Value => _value;
    }
}
