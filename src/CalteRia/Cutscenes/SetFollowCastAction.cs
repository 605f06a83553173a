/*
 * Makes a cast follow another cast of the same cutscene, chosen by the FollowCast id, when the
 * action starts. The target instance is looked up through the CutscenePlayer, which this class
 * receives by implementing INeedCutscenePlayer. Without a player, the cast's Follow is left as it
 * was. Only FollowCast is saved after the base data; the player reference is excluded from XML and
 * hidden from the property grid.
 */
using System;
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
    [DisplayName("Set follow cast")]
    public class SetFollowCastAction : CutsceneAction, INeedCutscenePlayer
    {
        private Guid _followCast;

        private CutscenePlayer _cutscenePlayer;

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
                // The label built in UIDisplay needs the player for its name lookup, so replacing
                // the player refreshes the label.
                OnPropertyChanged("UIDisplay");
                OnPropertyChanged("CutscenePlayer");
            }
        }

        [Category("Specific")]
        public virtual Guid FollowCast
        {
            get
            {
                return _followCast;
            }
            set
            {
                _followCast = value;
                OnPropertyChanged("FollowCast");
                updateUIDisplay();
            }
        }

        public override string UIDisplay
        {
            get
            {
                string followText = "";
                if (followText.Length == 0 && CutscenePlayer != null)
                {
                    followText = CutscenePlayer.Cutscene.CastNameForId(Cast);
                }
                // The label reads "Start following" when the lookup returned a non-empty name, and
                // "Stop following" otherwise, including when no player is set.
                if (followText.Length > 0)
                {
                    return $"Start following '{followText}' on '{CastName}'";
                }
                return $"Stop following on '{CastName}'";
            }
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (CutscenePlayer != null)
            {
                // Whatever GetCastInstance returns for the id is assigned, so the cast's Follow is
                // replaced on every run that has a player.
                cast.Follow = CutscenePlayer.Cutscene.GetCastInstance(FollowCast);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            FollowCast = reader.ReadGuid();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(FollowCast);
        }
    }
}
