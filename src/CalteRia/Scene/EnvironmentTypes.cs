using System;
using System.ComponentModel;

namespace CalteRia.Scene {
    /// <summary>
    ///     Values for an EnvironmentType to contain - basically, the weather for a Scene2d
    ///     and its layers.
    /// </summary>
    public enum EnvironmentTypes {
        None = 0,
        Basic = 1,
        Warship = 2,
        Mining = 3,
        Kraken = 4,

        /// <summary>
        /// Count stays last so it equals the number of weather types, five including None.
        /// </summary>
        [Browsable(false)] Count
    }

    /// <summary>
    ///     List of flags that can be used when going to a level to indicate what type of weather it should have.
    /// </summary>
    [Flags]
    public enum EnvironmentTypeFlags {
        /// <summary>
        /// Each flag is one bit shifted by the matching EnvironmentTypes value, so Basic is 2 and
        /// Kraken is 16; None has no flag.
        /// </summary>
        Basic = (1 << (int)EnvironmentTypes.Basic),

        Warship = (1 << (int)EnvironmentTypes.Warship),

        Mining = (1 << (int)EnvironmentTypes.Mining),

        Kraken = (1 << (int)EnvironmentTypes.Kraken),

        /// <summary>
        /// All is 0x1E and must be extended whenever a weather type is added.
        /// </summary>
        [Browsable(false)] All = Basic | Warship | Mining | Kraken
    }
}
