/*
 * Whether a lobby search value is compared as text or as a number.
 */
namespace Discord
{
    public enum LobbySearchCast
    {
        String = 1,
        Number = 2,
    }
}
