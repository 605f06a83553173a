/*
 * Exposes a hitbox rectangle and a depth Range for 3D trigger activation; the alias binds Range to
 * CalteRia.Types.Range.
 */
using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework;
using CalteRia.Types;

namespace CalteRia.Gameplay
{
    public interface ITrigger3DActivator : IGameObject
	{
        Rectangle Trigger3DActivatorHitbox { get; }
        Range Trigger3DActivatorDepth { get; }
    }
}
