/*
 * Gives an animated object a RigidBody built from its template collision box. Init creates the
 * body, and Reset moves the body to the object's position, resets it and enables it. Every later
 * position change is then copied to the body.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.GameObject;
using CalteRia.Physic;

namespace CalteRia
{
    /// <summary>An animated object with a body: it moves, falls and collides through its RigidBody.</summary>
    [SyrirenSerializable]
    public class Actor2d : AnimatedGameObject, IObjectWithBodyComponent
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Template)]
        public Rectangle CollisionBox { get; set; } = new Rectangle(-8, -16, 16, 16);

        [Browsable(false)]
        public RigidBody BodyComponent { get; private set; }

        [Browsable(false)]
        public bool IsFacingRight => !HorizontalFlipped;

        public override void Init()
        {
            base.Init();
            // Reset uses the body without a null check, so Init must run before Reset.
            BodyComponent = new RigidBody(this, CollisionBox);
        }

        public override void Reset()
        {
            base.Reset();
            BodyComponent.Position = Position;
            BodyComponent.Reset();
            // The body takes part in the scene's collisions from the start.
            BodyComponent.Enabled = true;
        }

        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                // The body is null before Init, so positions set earlier stay on the object alone.
                // A value the body already holds is not written again.
                if (BodyComponent != null && BodyComponent.Position != value)
                    BodyComponent.Position = value;
            }
        }
    }
}
