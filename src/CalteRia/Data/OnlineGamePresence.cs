/*
 * Online presence states; Count equals 3, the number of states before it, and Unknown is 4.
 */
namespace CalteRia.Data {
    public enum OnlineGamePresence {
        HeroSelect,
        Stage,
        MissionSelect,
        Count,
        Unknown
    }
}
