/*
 * Keys for session properties, and three skill levels from Beginner to Advanced.
 */
using CalteRia.System.Input;

namespace CalteRia.System.Networking
{
    public enum SessionProperty
    {
        GameMode,

        SkillLevel,

        ScoreToWin
    }

    public enum SkillLevel
    {
        Beginner,
        Intermediate,
        Advanced
    }
}
