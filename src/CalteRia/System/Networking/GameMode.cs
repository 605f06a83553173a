/*
 * Network game modes: practice, timed, and capture the flag.
 */
namespace CalteRia.System.Networking
{
    public enum GameMode
    {
        Practice,
        Timed,
        CaptureTheFlag
    }
}
