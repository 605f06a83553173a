/*
 * Game-object contract for auto-scrolling: flags for scrolling, despawning outside it and spawning
 * from its edge, a speed factor, and a motion callback.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Scene
{
    public interface IAutoScrollObject : IGameObject
    {
        bool CanAutoScroll { get; }
        bool CanDespawnOutsideAutoScroll { get; }
        float AutoScrollSpeedFactor { get; }
        bool ShouldSpawnFromAutoScrollEdge { get; }

        /// <param name="speed"> current horizontal scroll speed</param>
        void ApplyAutoScrollMotion(Vector3 speed);
    }
}
