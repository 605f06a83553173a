using System.ComponentModel;

namespace CalteRia.Input
{
    /// <summary>
    /// An enum of the mouse buttons Syriren supports (which includes buttons 1 and 2)
    /// </summary>
    public enum SyrirenMouseButton
    {
        /// <summary>
        /// Count holds 5, the number of real buttons, and is hidden from property grids.
        /// </summary>
        Left,
        Middle,
        Right,
        X1,
        X2,

        [Browsable(false)]
        Count
    }
}
