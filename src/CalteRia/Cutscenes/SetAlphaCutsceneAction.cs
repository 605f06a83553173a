/*
 * Sets a cast's Alpha to a fixed value the moment the action starts, with no fading or timing of
 * its own. The value is written to the cast passed to Start. Alpha is the only field this class
 * saves after the base data.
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
    [DisplayName("Set Alpha")]
    public class SetAlphaCutsceneAction : CutsceneAction
    {
        private float _alpha;

        [Category("Specific")]
        public float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("Alpha");
                updateUIDisplay();
            }
        }

        public override string UIDisplay => $"Set Alpha on '{CastName}' to {Alpha}";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Other actions here read the cast's Alpha when they write animator colours, so this
            // value also feeds those later colour writes.
            cast.Alpha = Alpha;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Alpha = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Alpha);
        }
    }
}
