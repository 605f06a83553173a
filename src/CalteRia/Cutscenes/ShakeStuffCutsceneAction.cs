/*
 * Shakes one cast, and optionally a second cast given by id, by setting both to the same random
 * Offset every ShakeTime seconds for Duration seconds. The range on each axis grows from MinShake
 * toward MaxShake through SyrirenMath.Lerp on the elapsed fraction, and each component is drawn
 * from minus to plus that range. Start zeroes both offsets and resolves the second cast through
 * the CutscenePlayer. Tick moves both casts and advances the timer, and the finishing Tick and End
 * both return them to zero.
 */
using System;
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
    [DisplayName("Shake Object")]
    public class ShakeStuffCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _timer;

        private float _shakeTimer;

        /// <summary>
        /// Resolved from SecondCast in Start. It is null when the id finds no instance, or when the
        /// instance is not an ICutsceneCastWithAnimator; in that case only the main cast shakes.
        /// </summary>
        private ICutsceneCastWithAnimator _secondCast;

        private float _duration;

        private CutscenePlayer _cutscenePlayer;

        private Vector3 _minShake;

        private Vector3 _maxShake;

        /// <summary>
        /// Id of the optional second cast; it is stored and saved as given, and looked up only in
        /// Start.
        /// </summary>
        private Guid _secondCastId;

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
        public Vector3 MinShake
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
        public Vector3 MaxShake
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
        public Guid SecondCast
        {
            get
            {
                return _secondCastId;
            }
            set
            {
                _secondCastId = value;
                OnPropertyChanged("SecondCast");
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

        public override string UIDisplay => $"Shake-Shake '{CastName}' over {Duration} seconds";

        public ShakeStuffCutsceneAction()
        {
            ShakeTime = 1f / 60f;
            // Z is 0 at both ends by default, so the Z range stays 0 throughout unless it is
            // edited.
            MinShake = new Vector3(1f, 1f, 0f);
            MaxShake = new Vector3(6f, 6f, 0f);
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;
            cast.Offset = Vector3.Zero;
            // The lookup needs the player, so without one this step is skipped.
            if (CutscenePlayer != null)
            {
                _secondCast = CutscenePlayer.Cutscene.GetCastInstance(SecondCast) as ICutsceneCastWithAnimator;
            }
            if (_secondCast != null)
            {
                _secondCast.Cast.Offset = Vector3.Zero;
            }
            // The countdown starts full, so the first offset appears only after ShakeTime has
            // elapsed.
            _shakeTimer = ShakeTime;
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);
            // End clears the offsets as well, whether or not the final Tick already did.
            CastInstance.Offset = Vector3.Zero;
            if (_secondCast != null)
            {
                _secondCast.Cast.Offset = Vector3.Zero;
            }
        }

        public override void Tick(float deltaTime)
        {
            _shakeTimer -= deltaTime;
            if (_shakeTimer <= 0f)
            {
                // For example, MinShake (1, 1, 0), MaxShake (6, 6, 0), Duration 2 and _timer 1
                // give a fraction of 0.5 for Lerp.
                Vector3 vector = SyrirenMath.Lerp(MinShake, MaxShake, _timer / Duration);
                // Each component lies between minus and plus its range, so the cast jitters on
                // both sides of its rest position. The same vector goes to both casts, so they
                // move together.
                Vector3 offset = new Vector3(SyrirenMath.GetRandom(0f - vector.X, vector.X), SyrirenMath.GetRandom(0f - vector.Y, vector.Y), SyrirenMath.GetRandom(0f - vector.Z, vector.Z));
                CastInstance.Offset = offset;
                if (_secondCast != null)
                {
                    _secondCast.Cast.Offset = offset;
                }
                _shakeTimer = ShakeTime;
            }
            _timer += deltaTime;
            // Zeroes both offsets on the frame the timer reaches Duration, so neither cast is left
            // displaced once IsDone turns true.
            if (IsDone)
            {
                CastInstance.Offset = Vector3.Zero;
                if (_secondCast != null)
                {
                    _secondCast.Cast.Offset = Vector3.Zero;
                }
            }
            base.Tick(deltaTime);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            MinShake = reader.ReadVector3();
            MaxShake = reader.ReadVector3();
            ShakeTime = reader.ReadSingle();
            Duration = reader.ReadSingle();
            // SecondCast comes last, after Duration; Write uses the same order.
            SecondCast = reader.ReadGuid();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(MinShake);
            writer.Write(MaxShake);
            writer.Write(ShakeTime);
            writer.Write(Duration);
            writer.Write(SecondCast);
        }
    }
}
