/*
 * Tests ray casts against a rigid body's rectangle, damage followed by a period of
 * invulnerability, and pushback impulses on an actor's displacement. Floor makes sure the graphics
 * device exists and builds a small tile collision layer. The damage and pushback tests call it
 * before creating their objects and ignore the layer it returns.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia.Combat;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    public class PhysicsTests
    {
        /// <summary>A 10x10 collision layer of 8 pixel tiles with a solid floor on row 8.</summary>
        static TileLayer Floor()
        {
            DeviceTests.EnsureDevice();
            // Ten by ten tiles of 8 pixels each.
            var layer = new TileLayer { TileSize = 8, TileScale = 8, Size = new Vector2(10, 10) };
            // TileMap is indexed row first, so this fills all ten columns of row 8 with solid
            // tiles.
            for (int x = 0; x < 10; x++)
                layer.TileMap[8][x].TileID = (int)TileIds.SolidBox;
            return layer;
        }

        [Fact]
        public void RayCast_HitsTheBodyOnItsNearSide_AndMissesBesideIt()
        {
            // The 8x8 rectangle placed at (40,16) covers x 40 to 48 and y 16 to 24. A ray along y
            // 20 enters at x 40, and a ray along y 40 passes outside the rectangle.
            var body = new RigidBody(new GameObject2d(), new Rectangle(0, 0, 8, 8)) { Position = new Vector3(40, 16, 0) };

            Assert.True(body.RayCast(new RayCastInfo { Start = new Vector2(0, 20), End = new Vector2(80, 20) }, out Vector2 hit));
            Assert.Equal(new Vector2(40, 20), hit);
            Assert.False(body.RayCast(new RayCastInfo { Start = new Vector2(0, 40), End = new Vector2(80, 40) }, out _));
        }

        [Fact]
        public void Hit_TakesItsDamage_ThenTheTakerIsInvulnerableUntilTheHurtTimeEnds()
        {
            Floor();
            var taker = new DamageTaker { MaxHP = 10 };
            taker.Setup(new AnimatedGameObject());
            // After Reset, HP starts at MaxHP, since one hit of 3 leaves 7.
            taker.Reset();

            Assert.True(taker.Hurt(3));
            Assert.Equal(7, taker.HP);
            // A hit during the invulnerability window returns false and leaves HP at 7.
            Assert.False(taker.Hurt(3));
            Assert.Equal(7, taker.HP);

            // Steps 1/60 s until the accumulated time passes the hurt duration. The extra tick
            // after the loop makes sure the timer is past its end despite float rounding.
            for (float t = 0; t <= EngineSettings.Singleton.DamageTakerInvulnerabilityHurtDuration; t += 1f / 60f)
                taker.Tick(1f / 60f);
            taker.Tick(1f / 60f);
            Assert.False(taker.IsInvulnerable);
            // 7 damage on 7 HP reaches 0, so the taker dies, and the test expects a dead taker not
            // to be invulnerable.
            Assert.True(taker.Hurt(7));
            Assert.True(taker.IsDead);
            Assert.False(taker.IsInvulnerable);
        }

        [Fact]
        public void Pushback_SendsTheBodyAlongTheHitNormal_WithItsDecelerationForAMoment()
        {
            Floor();
            var actor = new Actor2d();
            actor.Init();
            var pushback = new Pushback { CanBePushedBack = true };
            pushback.Setup(actor);
            // The impulse's first value becomes the X speed along UnitX (120), and its second
            // becomes the override deceleration on every axis (600,600,600).
            pushback.InitializePushback(new Impulse(120f, 600f), Vector3.UnitX);
            pushback.ApplyPushback(null);

            Assert.Equal(120f, actor.BodyComponent.Displacement.Speed.X);
            Assert.Equal(new Vector3(600f), actor.BodyComponent.Displacement.OverrideDeceleration);
            // 30 frames of 1/60 s is 0.5 s, after which the override deceleration is cleared.
            for (int frame = 0; frame < 30; frame++)
                pushback.Tick(1f / 60f);
            Assert.Null(actor.BodyComponent.Displacement.OverrideDeceleration);
        }
    }
}
