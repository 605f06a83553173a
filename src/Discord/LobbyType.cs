/*
 * Lobby visibility; Private is one and Public is two, with no zero member.
 */
namespace Discord
{
    public enum LobbyType
    {
        Private = 1,
        Public = 2,
    }
}
