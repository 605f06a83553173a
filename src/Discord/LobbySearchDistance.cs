/*
 * Search reach for lobbies, from Local at zero to Global at three.
 */
namespace Discord
{
    public enum LobbySearchDistance
    {
        Local = 0,
        Default = 1,
        Extended = 2,
        Global = 3,
    }
}
