/*
 * Actions a user can take on an activity; values start at one.
 */
namespace Discord
{
    public enum ActivityActionType
    {
        Join = 1,
        Spectate = 2,
    }
}
