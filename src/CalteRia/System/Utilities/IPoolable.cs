/*
 * Contract for pooled objects: settable Active and ShouldRelease flags, plus a Release method.
 */
using System.Diagnostics.CodeAnalysis;
using CalteRia.Components;
using CalteRia.Content;
using CalteRia.System.Scripting;

namespace CalteRia.System.Utilities
{
    public interface IPoolable
    {
        #region Methods

        bool Active { get; set; }

        bool ShouldRelease { get; set; }

        void Release();

        #endregion
    }
}
