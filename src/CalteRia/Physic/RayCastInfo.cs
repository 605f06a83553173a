using System;
using Microsoft.Xna.Framework;

namespace CalteRia.Physic
{
    /// <summary>A ray cast from Start to End through the playfield's tiles and the bodies, and what it may hit.</summary>
    public class RayCastInfo
    {
        public Vector2 Start;
        public Vector2 End;

        /// <summary>The sides of a tile or box the ray may hit.</summary>
        public DirectionTests TestMask = DirectionTests.All;
        public CollisionFlag CollisionMask = CollisionFlag.ALL;
        public PlayfieldFlag TileMask = PlayfieldFlag.ALL;
        public bool IgnoreFallThru;

        /// <summary>Whether a body that contains Start counts as hit.</summary>
        public bool TestStartContainedByBody;
        public bool IgnorePlayfieldTiles;
        public bool IgnorePlayfieldBodies;

        /// <summary>The height the ray is cast at, in 3D scenes.</summary>
        public float? TestZ;
        public RigidBody IgnoreBody;

        /// <summary>When set, only the bodies it accepts are tested.</summary>
        public Func<RayCastInfo, RigidBody, bool> BodyFilter;
    }
}
