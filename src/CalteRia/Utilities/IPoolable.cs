/*
 * Pooled object contract: active and should-release flags, plus a Release method.
 */
namespace CalteRia.Utilities
{
    public interface IPoolable
    {
        bool Active { get; set; }
        bool ShouldRelease { get; set; }

        void Release();
    }
}
