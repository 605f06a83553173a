/*
 * Runs a timed dialog line. Start resets the timer and, when the cast is a DialogCutsceneCast,
 * sets up the cast's text sound and has it play the localized text for Duration seconds. Tick adds
 * up elapsed time, and IsDone reports completion once that total reaches Duration, so the action
 * holds for that span. Duration, text ID, sound ID and the sound flag are stored in a fixed binary
 * order.
 */
using CalteRia.Helper;
using CalteRia.Localisation;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using CalteRia.Attributes;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    [DisplayName("Set Dialog")]
    public class DialogAction : CutsceneAction
    {
        LocID _textID = new LocID();
        SoundID _soundID = new SoundID();
        float _timer;
        float _duration;
        bool _soundEnabled;

        [Category("Specific")]
        public float Duration
        {
            get { return _duration; }
            // IsDone depends on Duration, so that property is notified as well as the label.
            set { _duration = value; OnPropertyChanged("IsDone"); OnPropertyChanged("UIDisplay"); OnPropertyChanged("Duration"); updateUIDisplay(); }
        }

        [Category("Specific")]
        public LocID TextID
        {
            get { return _textID; }
            set { _textID = value; OnPropertyChanged("UIDisplay"); OnPropertyChanged("TextID"); updateUIDisplay(); }
        }

        [Category("Specific")]
        public SoundID DialogSoundID
        {
            get { return _soundID; }
            set { _soundID = value; OnPropertyChanged("DialogSoundID"); updateUIDisplay(); }
        }

        [Category("Specific")]
        public bool DialogSoundEnabled
        {
            get { return _soundEnabled; }
            set { _soundEnabled = value; OnPropertyChanged("DialogSoundEnabled"); updateUIDisplay(); }
        }

        public override bool IsDone
        {
            get
            {
                // For example, with Duration 3 and ticks of 1 second, IsDone turns true on the
                // third tick. A Duration of 0 or less is done straight after Start.
                return _timer >= Duration;
            }
        }

        public override string UIDisplay
        {
            get
            {
                return String.Format("Show Dialog {0} on '{1}' over {2} seconds", _textID.ID, CastName, Duration);
            }
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // The timer is reset here so that a replayed action waits its full Duration again.
            _timer = 0;
            DialogCutsceneCast dialog = cast as DialogCutsceneCast;
            // Casts of any other type show no dialog, but the timer still runs and the action
            // still completes.
            if (dialog != null)
            {
                // An empty sound ID leaves the cast's current text sound in place, while the
                // enabled flag is always applied.
                if (!_soundID.IsEmpty)
                {
                    dialog.TextSound = _soundID;
                }

                dialog.TextSoundEnabled = _soundEnabled;
                dialog.Play(_textID.GetString(), Duration);
            }
        }

        public override void Tick(float deltaTime)
        {
            // Elapsed time is added before the base tick runs.
            _timer += deltaTime;
            base.Tick(deltaTime);
        }

        #region Serialization

        /// <summary>
        /// The field order must match Write.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Duration = reader.ReadSingle();
            TextID = new LocID(reader.ReadString());
            DialogSoundID = new SoundID(reader.ReadString());
            DialogSoundEnabled = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            // The IDs are written as strings and rebuilt into LocID and SoundID on Read.
            writer.Write(TextID.ID);
            writer.Write(DialogSoundID.ID);
            writer.Write(DialogSoundEnabled);
        }

        #endregion
    }

}
