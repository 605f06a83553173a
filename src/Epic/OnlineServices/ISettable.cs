/*
 * Declares one method, Set, that receives another object.
 */
namespace Epic.OnlineServices
{
    public interface ISettable
    {
        void Set(object other);
    }
}
