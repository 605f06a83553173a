/*
 * Holds any object in a reference whose Data only the constructor sets.
 */
namespace Epic.OnlineServices
{
    internal sealed class BoxedData
    {
        public object Data { get; private set; }
        public BoxedData(object data) => Data = data;
    }
}
