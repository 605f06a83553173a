/*
 * Holds FMOD constants: the native library name, a version number, and fixed limits on channels,
 * listeners, reverb instances and systems.
 */
namespace FMOD
{
    public class VERSION
    {
        public const int number = 0x00020220;
        public const string dll = "fmod";
    }

    public class CONSTANTS
    {
        public const int MAX_CHANNEL_WIDTH = 32;
        public const int MAX_LISTENERS = 8;
        public const int REVERB_MAXINSTANCES = 4;
        public const int MAX_SYSTEMS = 8;
    }
}
