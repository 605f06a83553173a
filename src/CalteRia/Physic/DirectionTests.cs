/*
 * Bit flags for which sides to test: left, right, ceiling, floor; All is int.MaxValue.
 */
using System;

namespace CalteRia.Physic
{
    [Flags]
    public enum DirectionTests
    {
        None = 0,
        All = int.MaxValue,
        Left = 1 << 0,
        Right = 1 << 1,
        Ceiling = 1 << 2,
        Floor = 1 << 3,
    }
}
