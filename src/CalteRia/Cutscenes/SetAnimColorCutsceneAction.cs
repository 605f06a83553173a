/*
 * Sets the animator colour of a cast to TargetColor once, when the action starts. The colour is
 * combined through WithAlpha with the cast's Alpha before it is assigned. Casts that are not an
 * ICutsceneCastWithAnimator, or that have no animator, are left unchanged.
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
    [DisplayName("Set Anim Color")]
    public class SetAnimColorCutsceneAction : CutsceneAction
    {
        private Color _targetColor;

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

        public override string UIDisplay => "Set Anim Color on '" + CastName + "' to #" + TargetColor.ToHexColorString();

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (cast is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                // Uses the cast argument directly, so the Alpha taken is the cast's value at the
                // moment this action starts.
                cutsceneCastWithAnimator.Animator.AnimColor = TargetColor.WithAlpha(cast.Alpha);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The colour is the only payload after the base data, and it is read and written as
            // RGBA in matching order.
            TargetColor = reader.ReadRGBA();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.WriteRGBA(TargetColor);
        }
    }
}
