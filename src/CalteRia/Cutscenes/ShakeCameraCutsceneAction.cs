/*
 * Starts a shake on the active scene's current camera and waits until that camera stops shaking.
 * Start hands Shake and Duration to ApplyCameraShake, but skips this when fast-forwarding or when
 * there is no active scene or camera. IsDone asks the camera rather than a local timer, so
 * completion follows the camera's own shake state. Shake and Duration are saved in that order
 * after the base data.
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
    [DisplayName("Shake Camera")]
    public class ShakeCameraCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        private float _duration;

        private CutscenePlayer _cutscenePlayer;

        private Vector2 _shake;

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
        public Vector2 Shake
        {
            get
            {
                return _shake;
            }
            set
            {
                _shake = value;
                OnPropertyChanged("Shake");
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
                OnPropertyChanged("Duration");
                updateUIDisplay();
            }
        }

        /// <summary>
        /// True when no scene is active. During fast-forward no shake is started, so it is true at
        /// once unless the camera is already shaking.
        /// </summary>
        public override bool IsDone => !(Scene2d.Active?.CurrentCamera.IsShaking ?? false);

        public override string UIDisplay => $"Shake camera over {Duration} seconds";

        public ShakeCameraCutsceneAction()
        {
            // The default Duration is 1/60 of a second (about 0.0167), and the default Shake is 6
            // on each axis.
            Duration = 1f / 60f;
            Shake = new Vector2(6f, 6f);
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (Scene2d.Active != null && Scene2d.Active.CurrentCamera != null && !fastforward)
            {
                Scene2d.Active.CurrentCamera.ApplyCameraShake(Shake, Duration);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Read order mirrors Write: Shake, then Duration.
            Shake = reader.ReadVector2();
            Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Shake);
            writer.Write(Duration);
        }
    }
}
