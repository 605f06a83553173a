/*
 * Fades the animator colour of a cutscene cast from the colour it has when the action starts to
 * TargetColor, over Duration seconds. Start records the starting colour and resets the timer. Each
 * Tick writes an interpolated colour and then advances the timer. End writes TargetColor outright,
 * so the final colour does not depend on where the last frame landed. Alpha is never interpolated;
 * it is taken from the cast's Alpha on every write. Read and Write keep Duration before the
 * colour.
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
    [DisplayName("Anim Color Fade")]
    public class ColorFadeCutsceneAction : CutsceneAction
    {
        private float _timer;

        /// <summary>
        /// Captured in Start only when the cast has an animator; otherwise it keeps whatever value
        /// it already held.
        /// </summary>
        private Color _startColor;

        private Color _targetColor;

        private float _duration;

        [Category("Specific")]
        public Color TargetColor
        {
            get
            {
                return _targetColor;
            }
            set
            {
                _targetColor = value;
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("TargetColor");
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
                // IsDone compares the timer with Duration, so a changed Duration can change IsDone
                // too.
                OnPropertyChanged("IsDone");
                OnPropertyChanged("Duration");
                updateUIDisplay();
            }
        }

        public override string UIDisplay => $"Fade color on '{CastName}' to #{TargetColor.ToHexColorString()} over {Duration} seconds";

        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;
            if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                _startColor = cutsceneCastWithAnimator.Animator.AnimColor;
            }
        }

        public override void End(bool fastforward = false)
        {
            base.End(fastforward);
            if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                // Snaps to the target so the end colour is exact even when the last Tick's
                // fraction fell short of 1.
                cutsceneCastWithAnimator.Animator.AnimColor = TargetColor.WithAlpha(CastInstance.Alpha);
            }
        }

        public override void Tick(float deltaTime)
        {
            if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                float t = _timer / Duration;
                // t is computed before the timer advances, so the first Tick after Start uses t =
                // 0; for example, Duration 2 and _timer 1 give t = 0.5. Alpha comes from the cast:
                // an Alpha of 0.5 gives (int)127.5 = 127.
                Color animColor = new Color((int)SyrirenMath.Lerp(_startColor.R, TargetColor.R, t), (int)SyrirenMath.Lerp(_startColor.G, TargetColor.G, t), (int)SyrirenMath.Lerp(_startColor.B, TargetColor.B, t), (int)(CastInstance.Alpha * 255f));
                cutsceneCastWithAnimator.Animator.AnimColor = animColor;
            }
            _timer += deltaTime;
            base.Tick(deltaTime);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Same order as Write: Duration, then the RGBA colour; changing one side without the
            // other misreads saved cutscenes.
            Duration = reader.ReadSingle();
            TargetColor = reader.ReadRGBA();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            writer.WriteRGBA(TargetColor);
        }
    }
}
