/*
 * Internal choice between two memory load modes; LOAD_MEMORY is zero.
 */
namespace FMOD.Studio
{
    internal enum LOAD_MEMORY_MODE : int
    {
        LOAD_MEMORY,
        LOAD_MEMORY_POINT
    }
}
