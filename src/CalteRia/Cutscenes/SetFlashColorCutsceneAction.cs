/*
 * Sets the flash colour of an animation cast when the action starts, and ignores every other kind
 * of cast. TargetColor is kept as given. The value handed to the cast, however, goes through
 * Color.FromNonPremultiplied, which scales red, green and blue by alpha.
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
    [DisplayName("Set Anim Flash Color (Animation Casts Only)")]
    public class SetFlashColorCutsceneAction : CutsceneAction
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

        public override string UIDisplay => "Set Anim Flash Color on '" + CastName + "' to #" + TargetColor.ToHexColorString();

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (cast is AnimationCutsceneCast animationCutsceneCast)
            {
                // For example, (255, 0, 0, 128) becomes (128, 0, 0, 128); with alpha 255 the
                // colour passes through as stored, and with alpha 0 it becomes transparent black.
                animationCutsceneCast.FlashColor = Microsoft.Xna.Framework.Color.FromNonPremultiplied(TargetColor.R, TargetColor.G, TargetColor.B, TargetColor.A);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            TargetColor = reader.ReadRGBA();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.WriteRGBA(TargetColor);
        }
    }
}
