using System;

namespace CalteRia.Physic
{
    [Flags]
    public enum PlayfieldFlag
    {
        /// <summary>
        /// Bits 10 and 11 are not used; the diagonals sit at 12 and 13.
        /// </summary>
        PLAYER = 1 << 0,
        AI = 1 << 1,
        BULLET_KILL = 1 << 2,
        FALLTHRU = 1 << 3,
        MODIFY_SPEED = 1 << 4,
        HALF_TILE = 1 << 5,
        QUICKSAND = 1 << 6,
        WALL = 1 << 7,
        FLOOR = 1 << 8,
        PIT = 1 << 9,
        DIAGONAL_TL_BR = 1 << 12,
        DIAGONAL_TR_BL = 1 << 13,
        LIQUID = 1 << 10,

        /// <summary>Free ground (a cell a body can stand or spawn on) and a pit, under the names the scene uses.</summary>
        Empty = FLOOR,
        BottomlessPit = PIT,

        /// <summary>
        /// PHYSICALS groups the flags that block movement bodies.
        /// </summary>
        PHYSICALS = PLAYER | AI | WALL,

        /// <summary>
        /// ALL covers the low 16 bits.
        /// </summary>
        ALL = 0xFFFF,
        NONE = 0,
    }
}
