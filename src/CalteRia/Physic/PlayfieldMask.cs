using System;

namespace CalteRia.Physic {
    /// <summary>
    ///     Flags used to indicate what specific collision behaviors playfield's should have.
    /// </summary>
    [Flags]
    public enum PlayfieldMask {
        PLAYER = 1 << 0,

        AI = 1 << 1,

        HOOK = 1 << 2,

        BULLET_KILL = 1 << 3, //e.g. blowdryer stuff.  stops bullets.

        FALLTHRU = 1 << 4, //If an object can go up through this object (invisiwalls too)

        MODIFY_SPEED = 1 << 5, //special regions for changing player and enemy move speeds

        HALF_TILE = 1 << 6,

        LIQUID = 1 << 7,

        LAVA = 1 << 8,

        SLUDGE = 1 << 9,

        NO_HOOK = 1 << 10, //flag for target locks and hooking

        BULLET = 1 << 11,

        NO_WALL_JUMP = 1 << 12, //blocks wall jumping on surfaces

        HOOKCONNECT = 1 << 13, //forces the hook to connect at specific points

        /// <summary>
        /// ROPE_ATTACHABLE can be used before its declaration because enum members may refer to
        /// later members; PHYSICALS is 0x4C07.
        /// </summary>
        PHYSICALS = PLAYER | AI | HOOK | NO_HOOK | BULLET | HOOKCONNECT | ROPE_ATTACHABLE,

        ROPE_ATTACHABLE = 1 << 14, //something a rope can attach to 

        /// <summary>
        /// ALL covers bits 0 to 15 only, so it includes every flag defined here.
        /// </summary>
        ALL = 0xFFFF,

        NONE = 0
    }
}
