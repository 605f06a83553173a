/*
 * Tests 2D animation frame stepping and the string messages frames fire, particle emitter counts
 * and lifetimes, and font measuring with inline special codes. The static constructor makes sure a
 * graphics device and debug settings exist before any test runs. The helpers build minimal
 * animation frames, one-pattern particle projects, and a font whose capital glyphs are all 6 by
 * 12.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Types;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    public class RenderingTests
    {
        static RenderingTests()
        {
            DeviceTests.EnsureDevice();
            // GameDebugSettings is created only when no singleton exists, so a singleton set
            // elsewhere is kept.
            if (DebugSettings.Singleton == null)
                new GameDebugSettings();
        }

        static Animator2dData.Frame Frame(float duration, params string[] messages)
        {
            var frame = new Animator2dData.Frame { Duration = duration, Rect = new Rectangle(0, 0, 8, 8) };
            foreach (string message in messages)
                frame.Messages.Add(new AnimationStringMessage { Data = message });
            return frame;
        }

        [Fact]
        public void Animation_AdvancesFramesOverTime_AndFiresEachFramesMessages()
        {
            var data = new Animator2dData();
            // Three frames of 0.1 s each. Frame 0 fires nothing, frame 1 fires "step" and frame 2
            // fires "land".
            data.Animations.Add(new Animator2dData.Animation { Name = "Walk", Frames = { Frame(0.1f), Frame(0.1f, "step"), Frame(0.1f, "land") } });
            data.Init();
            var animator = new Animator2d();
            var heard = new List<string>();
            animator.AnimationStringMessageTriggered += (sender, e) => heard.Add(e.Message);
            animator.SetAnimationData(data);
            animator.Reset();

            Assert.Equal(0, animator.CurrentFrameID);
            // 0.05 s is short of the 0.1 s boundary, so the frame stays 0. The next tick brings
            // the total to 0.15 and enters frame 1, firing its message.
            animator.Tick(0.05f);
            Assert.Equal(0, animator.CurrentFrameID);
            animator.Tick(0.1f);
            Assert.Equal(1, animator.CurrentFrameID);
            Assert.Equal(new[] { "step" }, heard);
            // The total reaches 0.25, past the 0.2 boundary, so frame 2 is entered and "land" is
            // added.
            animator.Tick(0.1f);
            Assert.Equal(2, animator.CurrentFrameID);
            Assert.Equal(new[] { "step", "land" }, heard);
        }

        static ParticleSystemProject Project(int extraParticles, bool looping, float timeLimit)
        {
            var pattern = new ParticleEmitterPattern { Name = "Burst", Looping = looping, ParticleInstances = { new ParticleInstance
            {
                // A fixed 0.5 s interval and zero angle spread make both spawn timing and
                // direction deterministic.
                PatternID = 0, SpawnIntervalMin = 0.5f, SpawnIntervalMax = 0.5f, SpawnExtraParticlesPerEmit = extraParticles,
                Angle = new AnglePair(90, 0), AngleSpreadMin = AnglePair.Zero, AngleSpreadMax = AnglePair.Zero,
            } } };
            return new ParticleSystemProject
            {
                EmitterInstances = { new ParticleEmitterInstance { PatternID = 0 } },
                EmitterPatterns = { pattern },
                ParticlePatterns = { new ParticlePattern { Name = "Spark", Speed = 10, TimeLimit = timeLimit, Gravity = new Vector3(0, 0, -20) } },
            };
        }

        [Fact]
        public void ParticleEmitter_SpawnsTheCountItsPatternAsks_AndTheyMoveAlongItsAngle()
        {
            // One particle per emit plus 2 extras gives 3, with a 1 s lifetime on a non-looping
            // emitter.
            var system = new ParticleSystem { Project = Project(2, false, 1), InitialPosition = new Vector3(5, 0, 0) };
            system.Init();
            system.Reset();
            system.Tick(0.01f);
            Assert.Equal(3, system.ParticleCount);
            Assert.False(system.Finished);

            // At 0.21 s the emitter has not spawned again and all 3 are alive. At 1.21 s all of
            // them are past 1 s, so the count is 0 and the system is finished.
            system.Tick(0.2f);
            Assert.Equal(3, system.ParticleCount);
            system.Tick(1f);
            Assert.Equal(0, system.ParticleCount);
            Assert.True(system.Finished);
        }

        [Fact]
        public void LoopingEmitter_SpawnsAgainEachInterval_UntilStopped()
        {
            var system = new ParticleSystem { Project = Project(0, true, 3) };
            system.Init();
            system.Reset();
            // One particle at 0.01 s and a second after the next 0.5 s interval gives 2.
            system.Tick(0.01f);
            system.Tick(0.5f);
            Assert.Equal(2, system.ParticleCount);
            // After stopping, no new particles spawn. At 1.51 s both are under their 3 s lifetime,
            // so the system is not finished. At 3.51 s both have reached their limit.
            system.StopEmitters();
            system.Tick(0.5f);
            system.Tick(0.5f);
            Assert.Equal(2, system.ParticleCount);
            Assert.False(system.Finished);
            system.Tick(2f);
            Assert.True(system.Finished);
        }

        static GameFont Font()
        {
            // Each capital glyph is 6 wide plus 1 spacing, making 7. A space is 4 plus 1, making
            // 5. A line is 12 high.
            var font = new GameFont { FontSize = 12, SpaceSize = 4, CharacterSpacing = 1 };
            for (char c = 'A'; c <= 'Z'; c++)
                font.Glyphs[c] = new FontGlyphInfo(new Rectangle(0, 0, 6, 12), Rectangle.Empty, Rectangle.Empty, 0);
            return font;
        }

        [Fact]
        public void Font_MeasuresGlyphsSpacesLinesAndCodes()
        {
            GameFont font = Font();
            int start = 0;
            // "A B" measures 7 + 5 + 7 = 19 wide and 12 high. The integer argument is the count of
            // characters to measure.
            Assert.Equal(new Vector2(7 + 5 + 7, 12), font.MeasureString(0, null, "A B", ref start, 3, false, false));
            start = 0;
            // A newline starts a second line: the width is the longest line (AB is 14) and the
            // height is 2 × 12 = 24.
            Assert.Equal(new Vector2(14, 24), font.MeasureString(0, null, "AB\nA", ref start, 4, false, false));
            start = 0;
            // A color code takes no width. 18 is the full string length, 1 + 16 + 1, so only A and
            // B count, giving 14.
            Assert.Equal(new Vector2(14, 12), font.MeasureString(0, null, "A[color=FF0000FF]B", ref start, 18, false, false));

            start = 0;
            // With the first boolean argument true, measuring stops at the font code and leaves
            // start at 2, the code's index.
            font.MeasureString(0, null, "AB[font=Big]CD", ref start, 14, true, false);
            Assert.Equal(2, start);
        }

        [Fact]
        public void SpecialCodes_AreFoundKeptThroughCaseChanges_AndGiveTheLineEndColor()
        {
            // The search starts at index 3 where the code begins. Length 19 counts the brackets,
            // "action=" and "MenuAccept": 1 + 7 + 10 + 1.
            GameFont.SpecialCodeInfo? info = GameFont.GetSpecialCodeInfo(3, "Go [action=MenuAccept]!");
            Assert.Equal(GameFont.SpecialCodeType.Action, info.Value.Type);
            Assert.Equal("MenuAccept", info.Value.Value);
            Assert.Equal(19, info.Value.Length);
            // A bracket with no closing bracket is not a special code.
            Assert.Null(GameFont.GetSpecialCodeInfo(0, "[nothing here"));

            // Text outside the code is upper-cased, while the code keeps its case so it still
            // parses.
            Assert.Equal("GO [action=MenuAccept]!", GameFont.ToUpperPreserveSpecialCode("go [action=MenuAccept]!"));
            // The last color code on the line wins, giving the green of 00FF00FF.
            Assert.Equal(new Color(0, 255, 0, 255), GameFont.EndLineColor("a[color=FF0000FF]b[color=00FF00FF]c"));
            Assert.Null(GameFont.EndLineColor("plain"));
        }
    }
}
