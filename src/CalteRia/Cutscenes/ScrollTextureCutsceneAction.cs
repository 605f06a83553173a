/*
 * Scrolls the texture of a texture cast by adding ScrollSpeed times the elapsed time to its
 * Scrolling offset, for Duration seconds. Start zeroes the timer and the cast's Scrolling, Tick
 * adds one step and advances the timer, and IsDone turns true once the timer reaches Duration. The
 * accumulated Scrolling is left in place when the action finishes. Casts that are not a
 * TextureCutsceneCast are timed but not scrolled.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Save;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    [DisplayName("Scroll Texture")]
    public class ScrollTextureCutsceneAction : CutsceneAction
    {
        private float _durationTimer;

        private Vector3 _scrollSpeed;

        private float _duration;

        [Category("Specific")]
        public Vector3 ScrollSpeed
        {
            get
            {
                return _scrollSpeed;
            }
            set
            {
                _scrollSpeed = value;
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("ScrollSpeed");
                updateUIDisplay();
            }
        }

        [Category("Specific")]
        public float Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("IsDone");
                OnPropertyChanged("Duration");
                updateUIDisplay();
            }
        }

        public override string UIDisplay => $"Scroll Texture '{CastName}' at {ScrollSpeed} over {Duration} seconds";

        public override bool IsDone => _durationTimer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _durationTimer = 0f;
            if (CastInstance is TextureCutsceneCast textureCutsceneCast)
            {
                // Scrolling starts from zero on every run, so the total is ScrollSpeed times the
                // elapsed time; for example, (0.5, 0, 0) for 2 seconds ends at (1, 0, 0).
                textureCutsceneCast.Scrolling = Vector3.Zero;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (CastInstance is TextureCutsceneCast)
            {
                ((TextureCutsceneCast)CastInstance).Scrolling += ScrollSpeed * deltaTime;
            }
            // Counted even when the cast is not a texture cast, so the action still ends after
            // Duration.
            _durationTimer += deltaTime;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Read order mirrors Write: ScrollSpeed, then Duration.
            ScrollSpeed = reader.ReadVector3();
            Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(ScrollSpeed);
            writer.Write(Duration);
        }
    }
}
