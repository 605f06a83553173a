/*
 * Internal enum holding the single alignment value 32 for memory loading.
 */
namespace FMOD.Studio
{
    internal enum LOAD_MEMORY_ALIGNMENT : int
    {
        VALUE = 32
    }
}
