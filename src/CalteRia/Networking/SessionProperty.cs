/*
 * Session properties: game mode, skill level and score needed to win.
 */
namespace CalteRia.Networking
{
    public enum SessionProperty
    {
        GameMode,
        SkillLevel,
        ScoreToWin,
    }
}
