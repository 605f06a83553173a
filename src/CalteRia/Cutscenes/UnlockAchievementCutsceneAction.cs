/*
 * Unlocks one achievement, by integer ID, through the global achievement manager as soon as the
 * action starts. The ID is its only serialized field.
 */
using CalteRia.Achievements;
using CalteRia.Helper;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
    [DisplayName("Unlock Achievement")]
    public class UnlockAchievementCutsceneAction : CutsceneAction
    {
        int _achievementID;

        [Category("Specific")]
        public int AchievementID
        {
            get { return _achievementID; }
            set { _achievementID = value; OnPropertyChanged("UIDisplay"); OnPropertyChanged("AchievementID"); updateUIDisplay(); }
        }


        public override string UIDisplay
        {
            get { return String.Format("Unlock achievement ID {0}", _achievementID); }
        }

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // There is no editor-mode or fast-forward check here, so UnlockAchievementAll is
            // called with the stored ID on every Start.
            AchievementManagerBase.Singleton.UnlockAchievementAll(_achievementID);
        }

        #region Serialization

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

            // The ID is stored as a 32-bit integer, matching Write.
            AchievementID = reader.ReadInt32();
        }

        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(AchievementID);
        }

        #endregion
    }
}
