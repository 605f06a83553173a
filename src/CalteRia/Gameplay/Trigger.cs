/*
 * Each tick the trigger scans the active scene's 2D objects. It keeps those that are active, not
 * disposed and have a body whose collision type shares a flag with ActivatorMask, and whose box
 * meets the zone. That set is compared with the previous tick's set, so OnEntered fires only for
 * newcomers and no exit event is ever sent. Listeners are looked up by id on every call, and Reset
 * clears the remembered occupants before telling listeners to set up. Trigger3D narrows the test
 * with a depth range on Position.Y and reports to its own listener interface instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;

namespace CalteRia.Gameplay
{
    /// <summary>
    /// A zone of the scene that tells its listeners (the objects named in Targets) when a body
    /// enters it, once per entry.
    /// </summary>
    [SyrirenSerializable]
    public class Trigger : GameObject2d
    {
        /// <summary>
        /// Zone is relative to Position2D; WorldZone adds the truncated position, so the default
        /// 32x32 box starts at the object's own position.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Rectangle Zone { get; set; } = new Rectangle(0, 0, 32, 32);

        /// <summary>The ids of the objects told of the trigger.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public List<System.Guid> Targets { get; set; } = new List<System.Guid>();

        /// <summary>The bodies of these kinds set the trigger off.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public CollisionFlag ActivatorMask { get; set; } = CollisionFlag.ALL;

        /// <summary>
        /// Objects found inside on the previous tick; used only to tell new entries from objects
        /// that stayed inside.
        /// </summary>
        private readonly HashSet<GameObject2d> _inside = new HashSet<GameObject2d>();

        /// <summary>
        /// Ids are resolved again on each enumeration. If no scene is active, nothing is yielded,
        /// and an id that resolves to an object of another type is skipped.
        /// </summary>
        protected IEnumerable<T> Listeners<T>() where T : class
        {
            foreach (System.Guid id in Targets)
            {
                if (Scene2d.Active?.Registry.Resolve(id) is T listener)
                    yield return listener;
            }
        }

        public override void Reset()
        {
            base.Reset();
            // After a reset, objects already standing in the zone are reported as entering on the
            // next tick.
            _inside.Clear();
            foreach (ITriggerListener listener in Listeners<ITriggerListener>())
                listener.OnTriggerSetup(this);
        }

        /// <summary>The zone where it is in the scene.</summary>
        public Rectangle WorldZone => new Rectangle((int)Position2D.X + Zone.X, (int)Position2D.Y + Zone.Y, Zone.Width, Zone.Height);

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            var inside = new HashSet<GameObject2d>();
            foreach (GameObjectData data in Scene2d.Active.GameObject2dList)
            {
                // The mask test is a bitwise AND, so a body counts if any one of its collision
                // flags is in ActivatorMask.
                if (data.GameObject is IObjectWithBodyComponent withBody && data.GameObject.Active && !data.GameObject.Disposed
                    && withBody.BodyComponent != null && (withBody.BodyComponent.CollisionType & ActivatorMask) != 0 && IsInside(data.GameObject, withBody.BodyComponent))
                {
                    inside.Add(data.GameObject);
                }
            }
            // Example: last tick {A}, this tick {A, B}; only B fires. If A later leaves and comes
            // back, it fires again.
            foreach (GameObject2d activator in inside)
            {
                if (!_inside.Contains(activator))
                    OnEntered(activator);
            }
            // Replacing the set, rather than adding to it, is what forgets objects that have left
            // and lets them fire again on re-entry.
            _inside.Clear();
            _inside.UnionWith(inside);
        }

        /// <summary>
        /// The body's CollisionRect is relative to the object's position, and both positions are
        /// truncated to int. Example: position (10.7, 5) and rect (-4, -8, 8, 8) give (6, -3, 8,
        /// 8). The XNA Intersects test is strict, so boxes that only touch at an edge do not count.
        /// </summary>
        protected virtual bool IsInside(GameObject2d activator, RigidBody body)
        {
            Rectangle rect = body.CollisionRect;
            Vector2 at = activator.Position2D;
            return WorldZone.Intersects(new Rectangle((int)at.X + rect.X, (int)at.Y + rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// A Trigger3D overrides this without calling it, so only plain triggers send
        /// OnTriggerChange.
        /// </summary>
        protected virtual void OnEntered(GameObject2d activator)
        {
            foreach (ITriggerListener listener in Listeners<ITriggerListener>())
                listener.OnTriggerChange(this, activator);
        }

        public override Rectangle GetSelectionZone()
        {
            return WorldZone;
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            Renderer.Singleton.DrawRectangle(WorldZone, Color.Yellow, 0f, false);
        }
    }

    /// <summary>A trigger of a 3D scene: its activators also have to be within its depth.</summary>
    [SyrirenSerializable]
    public class Trigger3D : Trigger
    {
        /// <summary>
        /// The default range -16..16 is passed through Offset with the trigger's Position.Y before
        /// it is compared with the activator's depth.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Types.Range Depth { get; set; } = new Types.Range(-16, 16);

        /// <summary>
        /// An ITrigger3DActivator is tested with its own hitbox, compared to WorldZone as is with
        /// no position added, and its own depth range. Any other body uses the 2D test plus a
        /// zero-length range at its Y.
        /// </summary>
        protected override bool IsInside(GameObject2d activator, RigidBody body)
        {
            if (activator is ITrigger3DActivator activator3D)
            {
                Rectangle box = activator3D.Trigger3DActivatorHitbox;
                return WorldZone.Intersects(box) && Depth.Offset(Position.Y).Intersects(activator3D.Trigger3DActivatorDepth.Offset(activator.Position.Y));
            }
            return base.IsInside(activator, body) && Depth.Offset(Position.Y).Intersects(new Types.Range(activator.Position.Y, activator.Position.Y));
        }

        public override void Reset()
        {
            // The base call runs first, so _inside is cleared and ITriggerListener objects are set
            // up; an object implementing both interfaces gets two setup calls.
            base.Reset();
            foreach (ITrigger3DListener listener in Listeners<ITrigger3DListener>())
                listener.OnTriggerSetup(this);
        }

        /// <summary>
        /// This replaces the base method, so ITriggerListener targets of a 3D trigger get
        /// OnTriggerSetup but never OnTriggerChange.
        /// </summary>
        protected override void OnEntered(GameObject2d activator)
        {
            foreach (ITrigger3DListener listener in Listeners<ITrigger3DListener>())
                listener.OnTriggered(this, activator);
        }
    }
}
