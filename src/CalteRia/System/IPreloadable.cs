/*
 * Contract pairing a Preload action with a Preloaded status flag.
 */
using Syriren.Extensions;

namespace CalteRia.System
{
    public interface IPreloadable
    {
        #region Properties

        bool Preloaded { get; }

        #endregion

        #region Methods

        void Preload();

        #endregion
    }
}
