/*
 * Network session states, from disconnected through creating or joining to playing.
 */
namespace CalteRia.Networking
{
    public enum NetworkSessionState
    {
        Disconnected,
        Disconnecting,
        CreatingGame,
        JoiningGame,
        JoiningInvite,
        Playing
    }
}
