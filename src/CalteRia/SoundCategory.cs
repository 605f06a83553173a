#region

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NLog;
using CalteRia.Data;

#endregion

namespace CalteRia {
    /// <summary>
    ///     Possible types of sound - sfx and vo (each may have different, independent volume controls).
    /// </summary>
    public enum SoundCategory {
        /// <summary>
        /// Each category has its own volume control, independent of the other.
        /// </summary>
        SFX,

        VO
    }
}
