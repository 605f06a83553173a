using System.Collections.Generic;

namespace CalteRia.Physic {
    /// <summary>
    ///     Interface that can be implemented by PhysicsObject2ds to add multiple physics components
    ///     within the same object (for example, segmented worm enemy, or a decoy that needs 2 active
    ///     collision bodies
    /// </summary>
    public interface IObjectWithMultipleBodyComponents {
        /// <summary>
        /// Indices into this list are the ones passed to IsBodyVulnerable.
        /// </summary>
        List<RigidBody> BodyComponents { get; }

        /// <summary>
        ///     Object implementing this should return true if the Body Component at the given index
        ///     can be damaged by a player.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        bool IsBodyVulnerable(int i);
    }
}
