using System;
using Microsoft.Xna.Framework;
using CalteRia.Messaging;

namespace CalteRia.Physic {
    /// <summary>
    ///     Flags used to determine the type of body a physics body is, and
    ///     what collisions it cares about.
    /// </summary>
    [Flags]
    public enum CollisionMask {
        PLAYFIELD = 1 << 0,

        PLAYER = 1 << 1,

        ENEMY = 1 << 2,

        PROJECTILE = 1 << 3,

        TRIGGER = 1 << 4,

        PICKUP = 1 << 5,

        LADDER = 1 << 6,

        BREAKABLE = 1 << 7,

        C4 = 1 << 8,

        HOOKSHOT = 1 << 9,

        HOOKABLE = 1 << 10,

        ROPE_ATTACHABLE = 1 << 11, //swingable things like chains.

        EXPLOSIVE = 1 << 12,

        NONE = 0,

        /// <summary>
        /// ALL sets only the low 16 bits, so any flag above bit 15 would be left out.
        /// </summary>
        ALL = 0xFFFF
    }
}
