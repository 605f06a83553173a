/*
 * Answers to a join request, numbered as the native side expects.
 */
namespace Discord
{
    public enum ActivityJoinRequestReply
    {
        No = 0,
        Yes = 1,
        Ignore = 2,
    }
}
