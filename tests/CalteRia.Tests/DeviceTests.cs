/*
 * Tests the renderer, render list and camera on a real graphics device. The device and engine are
 * built once per process by the static Renderer field. Other test classes reach it through
 * EnsureDevice, and ContextTests also uses RunQueuedGraphicsWork. DrawInto pushes a small render
 * target, runs drawing calls into it and reads the pixels back row by row. Tests that depend on
 * Renderer.Singleton reassign it first, in case another test replaced it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Menu;
using CalteRia.Scene;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>Tests that need a graphics device (run under a display, or xvfb-run); the engine is started once for all tests.</summary>
    [Collection("Device")]
    public class DeviceTests
    {
        /// <summary>
        /// Static initialisation runs MakeRenderer at most once per process, and every test then
        /// shares this device and engine.
        /// </summary>
        static readonly Renderer Renderer = MakeRenderer();

        public static void EnsureDevice()
        {
            // Reading the field forces the one-time start-up, and the assignment restores the
            // shared renderer as the singleton.
            Renderer.Singleton = Renderer;
        }

        static Renderer MakeRenderer()
        {
            // A Game and GraphicsDeviceManager are created and the device is made directly,
            // without running the game loop.
            var game = new Game();
            var graphics = new GraphicsDeviceManager(game);
            ((IGraphicsDeviceManager)graphics).CreateDevice();
            // The engine starts as the program starts it, with --cheats; saves go to a folder of the tests' own,
            // written when a test ticks the save system.
            ContextManager.ThreadedSaveSystem = false;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calteria-tests-" + Guid.NewGuid().ToString("N")));
            CheatManager.Enabled = true;
            CalteRiaGame.StartEngine(game, graphics);
            // MonoGame's loop runs the graphics work that other threads (the preloading of the
            // global assets) queue for the thread of the device; the tests have no loop, so this
            // thread runs that queue until the preloading is done.
            while (ContextManager.Singleton.PreloadState != ContextManager.PreloadingState.Finished)
            {
                // Without this, work queued for the device thread would never run, and the wait
                // for Finished would never end.
                RunQueuedGraphicsWork();
                System.Threading.Thread.Sleep(1);
            }
            // StartEngine has set Renderer.Singleton by this point, and that renderer is the one
            // kept.
            return Renderer.Singleton;
        }

        /// <summary>Runs the graphics work that loading threads queued for the thread of the device, as MonoGame's loop does.</summary>
        internal static void RunQueuedGraphicsWork()
        {
            // MonoGame's Threading class is internal, so its Run method is reached by reflection.
            // If either name is not found, a null is dereferenced and the call throws.
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetMethod("Run", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
        }

        /// <summary>
        /// Draws into a fresh size-by-size render target and returns its pixels in row-major order,
        /// so pixel (x, y) is at index y * size + x.
        /// </summary>
        Color[] DrawInto(int size, Action draw)
        {
            Renderer.Singleton = Renderer;
            using var target = new RenderTarget2D(Renderer.GraphicsDevice, size, size);
            // Push redirects drawing to the target. The matching Pop comes before GetData, so the
            // read sees a finished frame.
            Renderer.Push(true, Vector2.Zero, new Viewport(0, 0, size, size), 1f, false, target, null);
            draw();
            Renderer.Pop();
            var pixels = new Color[size * size];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void Renderer_DrawsTheLowerPriorityInFront_WhateverTheOrderOfTheCalls()
        {
            var rect = new Rectangle(0, 0, 4, 4);
            Color[] pixels = DrawInto(4, () =>
            {
                Renderer.DrawBox(rect, Color.Red, 0.2f);
                Renderer.DrawBox(rect, Color.Blue, 0.8f);
            });
            // Index 5 in a 4-wide image is (1, 1), inside both boxes. Red, at priority 0.2, shows
            // in front of blue at 0.8 even though blue was drawn after it.
            Assert.Equal(Color.Red, pixels[5]);

            pixels = DrawInto(4, () =>
            {
                Renderer.Offset = new Vector2(2, 0);
                // With Offset at (2, 0), the 1x1 box lands at x = 2, so pixel 0 stays transparent.
                Renderer.DrawBox(new Rectangle(0, 0, 1, 1), Color.Lime, 0f);
                Renderer.Offset = Vector2.Zero;
            });
            Assert.Equal(Color.Transparent, pixels[0]);
        }

        [Fact]
        public void Text_IsMeasuredByItsFont_AndAlignedOnThePosition()
        {
            // "AB" in font 0 measures 12 by 12, so the drawn text should span 12 columns.
            Assert.Equal(new Vector2(12, 12), Renderer.MeasureString(0, "AB"));
            // For a position x of 20 and a width of 12: Left spans 20 to 31, Right ends at 20 and
            // spans 8 to 19, and Centered starts at 20 - 6 and spans 14 to 25.
            foreach (var (alignment, left, right) in new[] { (Renderer.Alignment.Left, 20, 31), (Renderer.Alignment.Right, 8, 19), (Renderer.Alignment.Centered, 14, 25) })
            {
                Color[] pixels = DrawInto(32, () => Renderer.DrawTextAligned(0, new Vector2(20, 0), "AB", Color.White, Color.Transparent, alignment));
                // First starts at 32 and last at -1 so that any opaque pixel replaces both. Here i
                // % 32 is the column.
                int first = 32, last = -1;
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (pixels[i].A == 0)
                        continue;
                    first = Math.Min(first, i % 32);
                    last = Math.Max(last, i % 32);
                }
                Assert.InRange(first, left, right);
                // The asserts allow a bounding range rather than exact columns, since glyph edges
                // may be transparent.
                Assert.InRange(last, first, right);
            }
        }

        [Fact]
        public void TextWithAShadow_KeepsTheTextsColourOnItsGlyphs()
        {
            const string text = "Show Music Sound Shadows";
            Color[] plain = DrawInto(160, () => Renderer.DrawTextAligned(0, Vector2.Zero, text, Color.White, Color.Transparent, Renderer.Alignment.Left));
            // The shadow is offset by one pixel in black.
            Color[] shadowed = DrawInto(160, () => Renderer.DrawTextAlignedDropShadow(0, Vector2.Zero, Vector2.One, text, Color.White, Color.Transparent, Color.Black, Renderer.Alignment.Left));
            Assert.Contains(Color.White, plain);
            for (int i = 0; i < plain.Length; i++)
                if (plain[i] == Color.White)
                    Assert.Equal(Color.White, shadowed[i]);
        }

        /// <summary>
        /// A leaf layer that adds its name to a shared log when rendered. The log is how the test
        /// sees draw order. It has no sub-layers, and its flat and shadow methods do nothing.
        /// </summary>
        class Layer : ISubLayer
        {
            public readonly string Name;
            public readonly float Priority;
            public readonly List<string> Log;
            public Layer(string name, float priority, List<string> log) { Name = name; Priority = priority; Log = log; }
            public IEnumerable<ISubLayer> SubLayers { get { yield break; } }
            public bool CanRenderFlat => false;
            public float GetRenderPriority() => Priority;
            public float GetRenderFlatPriority() => Priority;
            public void Render() => Log.Add(Name);
            public void RenderFlat() { }
            public void RenderShadow() { }
        }

        [Fact]
        public void RenderList_DrawsTheBackFirst_AndItemsOfOnePriorityInTheOrderAdded()
        {
            Renderer.Singleton = Renderer;
            var log = new List<string>();
            var list = new RenderList();
            list.AddSubLayer(new Layer("hud", 0.1f, log));
            list.AddSubLayer(new Layer("sky", 0.9f, log));
            list.AddSubLayer(new Layer("hero", 0.5f, log));
            list.AddSubLayer(new Layer("crate", 0.5f, log));
            list.Render();
            // Higher priority values are drawn first, so they sit at the back: 0.9, then both 0.5
            // layers in the order added, then 0.1. This matches the renderer test above, where the
            // lower value ends up in front.
            Assert.Equal(new[] { "sky", "hero", "crate", "hud" }, log);
        }

        [Fact]
        public void Camera_ShowsTheZoneAtItsPosition_AndFollowsItsTargets()
        {
            Renderer.Singleton = Renderer;
            var camera = new GameCamera2d();
            camera.SetRenderView(0, 0, 320, 180);
            camera.Position2D = new Vector2(100, 50);
            // Position2D is the top-left of the zone. The centre is (100 + 320/2, 50 + 180/2) =
            // (260, 140).
            Assert.Equal(new Rectangle(100, 50, 320, 180), camera.GetScreenZone());
            Assert.Equal(new Vector2(260, 140), camera.CenterPos);
            camera.Zoom = 0.5f;
            // A zoom of 0.5 shows twice the area, so the 320 by 180 view covers 640 by 360 from
            // the same corner.
            Assert.Equal(new Rectangle(100, 50, 640, 360), camera.GetScreenZone());
            camera.Zoom = 1f;

            var hero = new GameObject2d { Position = new Vector3(1000, 400, 0) };
            camera.CameraType = GameCamera2d.CameraStyle.Free;
            camera.AddTarget(hero);
            // In Free style, one update of 1/60 s centres the camera exactly on its single target.
            camera.UpdatePosition(1f / 60);
            Assert.Equal(new Vector2(1000, 400), camera.CenterPos);

            hero.Position = new Vector3(1100, 500, 0);
            camera.CameraType = GameCamera2d.CameraStyle.Horizontal;
            camera.UpdatePosition(1f / 60);
            // In Horizontal style, X moves only part of the way toward 1100 in one frame, and Y
            // stays at 400 even though the target moved down.
            Assert.InRange(camera.CenterPos.X, 1000.1f, 1099.9f);
            Assert.Equal(400, camera.CenterPos.Y);
        }

        [Fact]
        public void CameraShake_StaysWithinItsStrength_AndEnds()
        {
            Renderer.Singleton = Renderer;
            var camera = new GameCamera2d();
            // The shake strength is 4 on X and 2 on Y, for 0.5 s.
            camera.ApplyCameraShake(new Vector2(4, 2), 0.5f);
            Assert.True(camera.IsShaking);
            // ShakeOffset is read 20 times without updating, and each reading must stay within the
            // strength on each axis.
            for (int i = 0; i < 20; i++)
            {
                Vector2 offset = camera.ShakeOffset;
                Assert.InRange(Math.Abs(offset.X), 0, 4);
                Assert.InRange(Math.Abs(offset.Y), 0, 2);
            }
            // An update of 0.6 s is longer than the 0.5 s shake, so the shake ends and its offset
            // returns to zero.
            camera.UpdatePosition(0.6f);
            Assert.False(camera.IsShaking);
            Assert.Equal(Vector2.Zero, camera.ShakeOffset);
        }
    }
}
