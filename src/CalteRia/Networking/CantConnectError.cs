using System.Linq;

namespace CalteRia.Networking
{
    /// <summary>
    /// Errors that can stop us being able to connect to other players online (steam and PS)
    /// <para>
    /// These are used as the index to display a message to the player when they run into one of these errors in the lobby
    /// </para>
    /// <note type="implementnote">Keep all matching up from system + lobby</note>
    /// </summary>
    public enum CantConnectError
    {
        /// <summary>
        /// Used as an index into the lobby message list, so order must match it; Count gives its
        /// size.
        /// </summary>
        SignedOut,
        MissingPSPlus,
        AgeRestriction,
        SystemUpdateRequired,
        ApplicationUpdateRequired,

        /// <summary>
        /// Keep this last so it equals the number of errors.
        /// </summary>
        Count
    }
}
