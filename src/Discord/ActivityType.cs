/*
 * Kinds of activity, numbered from zero as the native side expects.
 */
namespace Discord
{
    public enum ActivityType
    {
        Playing = 0,
        Streaming = 1,
        Listening = 2,
        Watching = 3,
    }
}
