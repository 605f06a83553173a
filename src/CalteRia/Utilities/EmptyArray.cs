/*
 * Shares one zero-length array per element type, avoiding repeated allocations.
 */
namespace CalteRia.Utilities
{
    public class EmptyArray<T>
    {
        private static T[] _value = new T[0];

        public static T[] Value
        {
            get { return _value; }
        }
    }
}
