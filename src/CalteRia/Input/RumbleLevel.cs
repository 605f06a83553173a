/*
 * Rumble strengths from Light to Big, with None placed last at value three.
 */
namespace CalteRia.Input
{
    public enum RumbleLevel
    {
        Light,
        Mid,
        Big,
        None,
    }
}
