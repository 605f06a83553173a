/*
 * Collision category bit flags, eleven named bits from PLAYFIELD to CAMERA, plus an extension
 * method that tests whether two flag sets overlap.
 */
using System;

namespace CalteRia.Physic
{
    [Flags]
    public enum CollisionFlag
    {
        PLAYFIELD = 1 << 0,
        PLAYER = 1 << 1,
        ENEMY = 1 << 2,
        PROJECTILE = 1 << 3,
        TRIGGER = 1 << 4,
        PICKUP = 1 << 5,
        LADDER = 1 << 6,
        BREAKABLE = 1 << 7,
        HOOKABLE = 1 << 8,
        FAKE_TILE = 1 << 9,
        CAMERA = 1 << 10,

        NONE = 0,

        ALL = 0xFFFF,
    }

    public static class CollisionFlagExtensions
    {
        /// <summary>Whether the flags share at least one bit with the others.</summary>
        public static bool HasSome(this CollisionFlag flags, CollisionFlag others)
        {
            // Any shared bit counts: PLAYER|ENEMY against ENEMY gives 4, so true; against NONE the
            // result is zero, so false.
            return (flags & others) != 0;
        }
    }
}
