/*
 * Shakes the whole cutscene by moving its RenderOffset to a new random position every ShakeTime
 * seconds, for Duration seconds. The allowed range grows from MinShake toward MaxShake through
 * SyrirenMath.Lerp on the elapsed fraction. Start resets both timers, and Tick picks offsets and
 * advances time. Both the finishing Tick and End put the offset back to zero. Tick and End reach
 * the cutscene through CutscenePlayer, so the player must be supplied through INeedCutscenePlayer
 * before they run.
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
    [DisplayName("Shake Cutscene")]
    public class ShakeCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        /// <summary>
        /// Time elapsed since Start; IsDone compares it with Duration.
        /// </summary>
        private float _timer;

        /// <summary>
        /// Counts down to the next offset change and is refilled with ShakeTime each time an offset
        /// is picked.
        /// </summary>
        private float _shakeTimer;

        private float _duration;

        private CutscenePlayer _cutscenePlayer;

        private Vector2 _minShake;

        private Vector2 _maxShake;

        private float _shakeTime;

        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer
        {
            get
            {
                return _cutscenePlayer;
            }
            set
            {
                _cutscenePlayer = value;
                OnPropertyChanged("CutscenePlayer");
            }
        }

        [Category("Specific")]
        public Vector2 MinShake
        {
            get
            {
                return _minShake;
            }
            set
            {
                _minShake = value;
                OnPropertyChanged("MinShake");
            }
        }

        [Category("Specific")]
        public Vector2 MaxShake
        {
            get
            {
                return _maxShake;
            }
            set
            {
                _maxShake = value;
                OnPropertyChanged("MaxShake");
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
                OnPropertyChanged("IsDone");
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("Duration");
                updateUIDisplay();
            }
        }

        [Category("Specific")]
        public float ShakeTime
        {
            get
            {
                return _shakeTime;
            }
            set
            {
                _shakeTime = value;
                OnPropertyChanged("ShakeTime");
            }
        }

        public override bool IsDone => _timer >= Duration;

        public override string UIDisplay => $"Shake screen over {Duration} seconds";

        public ShakeCutsceneAction()
        {
            // By default a new offset is picked every 1/60 of a second, with a range going from 1
            // to 6 on each axis.
            ShakeTime = 1f / 60f;
            MinShake = new Vector2(1f, 1f);
            MaxShake = new Vector2(6f, 6f);
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;
            // Because the countdown starts full, the first offset is picked only once ShakeTime
            // has passed, not on the first Tick.
            _shakeTimer = ShakeTime;
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);
            CutscenePlayer.Cutscene.RenderOffset = Vector2.Zero;
        }

        public override void Tick(float deltaTime)
        {
            _shakeTimer -= deltaTime;
            if (_shakeTimer <= 0f)
            {
                // For example, Duration 2 and _timer 1 give a fraction of 0.5 for Lerp between
                // MinShake and MaxShake.
                Vector2 vector = SyrirenMath.Lerp(MinShake, MaxShake, _timer / Duration);
                // Each axis is drawn from 0 up to its range, so offsets never go negative, unlike
                // the symmetric range in ShakeStuffCutsceneAction.
                Vector2 value = new Vector2(SyrirenMath.GetRandom(0f, vector.X), SyrirenMath.GetRandom(0f, vector.Y));
                CutscenePlayer.Cutscene.RenderOffset = value;
                _shakeTimer = ShakeTime;
            }
            _timer += deltaTime;
            // Clears the offset on the same frame that IsDone turns true, so the last random
            // offset is not left showing.
            if (IsDone)
            {
                CutscenePlayer.Cutscene.RenderOffset = Vector2.Zero;
            }
            base.Tick(deltaTime);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Order must match Write: MinShake, MaxShake, ShakeTime, Duration.
            MinShake = reader.ReadVector2();
            MaxShake = reader.ReadVector2();
            ShakeTime = reader.ReadSingle();
            Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(MinShake);
            writer.Write(MaxShake);
            writer.Write(ShakeTime);
            writer.Write(Duration);
        }
    }
}
