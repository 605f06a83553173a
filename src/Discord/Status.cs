/*
 * Online state of a user, from Offline at zero through DoNotDisturb at three.
 */
namespace Discord
{
    public enum Status
    {
        Offline = 0,
        Online = 1,
        Idle = 2,
        DoNotDisturb = 3,
    }
}
