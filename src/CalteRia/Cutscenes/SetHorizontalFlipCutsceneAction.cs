/*
 * Sets whether a cast is drawn mirrored horizontally, applied once when the action starts. The
 * flag is written only when the cast argument is present and CastInstance reports
 * CanDoCutsceneActions. The single boolean is saved after the base data.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Input;
using CalteRia.Save;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    [DisplayName("Set Horizontal Flip")]
    public class SetHorizontalFlipCutsceneAction : CutsceneAction
    {
        private bool _isFlipped;

        [Category("Specific")]
        public bool IsFlipped
        {
            get
            {
                return _isFlipped;
            }
            set
            {
                _isFlipped = value;
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("IsFlipped");
                updateUIDisplay();
            }
        }

        public override string UIDisplay => $"Set Horizontal Flip to {IsFlipped} on '{CastName}'";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Both conditions must hold; a cast that declines cutscene actions keeps its current
            // flip state.
            if (cast != null && CastInstance.CanDoCutsceneActions)
            {
                cast.HorizontalFlipped = IsFlipped;
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            IsFlipped = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(IsFlipped);
        }
    }
}
