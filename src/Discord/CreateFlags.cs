/*
 * Options for creating the SDK core; zero is the default behaviour.
 */
namespace Discord
{
    public enum CreateFlags
    {
        Default = 0,
        NoRequireDiscord = 1,
    }
}
