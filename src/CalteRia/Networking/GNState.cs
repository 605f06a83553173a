using System;

namespace CalteRia.Networking
{
    /// <summary>
    /// Enum for the ready enum sent over
    /// </summary>
    public enum GNState
    {
        /// <summary>
        /// Values are sent over the network, so order must stay the same on both ends.
        /// </summary>
        waiting,
        ready,
        done
    }
}
