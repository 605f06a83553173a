/*
 * Three skill levels, Beginner, Intermediate and Advanced, numbered zero to two.
 */
namespace CalteRia.Networking
{
    public enum SkillLevel
    {
        Beginner,
        Intermediate,
        Advanced
    }
}
