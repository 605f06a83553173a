/*
 * Describes one achievement: its string ID, a hidden flag, and localised title and description
 * keys built from that ID. The base DoCheck never reports completion. GetStateString is empty
 * while the achievement is locked and shows the completed text otherwise. Subclasses override
 * DoCheck, GetStateString and EpicStatTresholds to add real conditions, as StatAchievementInfo
 * does.
 */
using CalteRia.Localisation;
using CalteRia.Save;
using CalteRia.Stats;

namespace CalteRia.Achievements
{
    public class AchievementInfo
    {
        LocID _title = new LocID();
        LocID _description = new LocID();

        public bool Hidden { get; protected set; }
        public string Title { get => _title.GetString(); }
        public string Description { get => _description.GetString(); }
        public string ID { get; private set; } = "";

        public static readonly LocID COMPLETED_LOC = new LocID("mnuChallengeCompleted");

        public AchievementInfo(string id, bool hidden = false)
        {
            ID = id;
            Hidden = hidden;
            // Both keys come from the ID; for example, ID "Win10" gives the keys "achvTitleWin10"
            // and "achvDescWin10".
            _title.ID = string.Format("achvTitle{0}", ID);
            _description.ID = string.Format("achvDesc{0}", ID);
        }

        public virtual void Init()
        {
        }

        public virtual bool DoCheck(StatsAchievementsSave save)
        {
            return false;
        }

        public virtual string GetStateString(StatsAchievementsSave save)
        {
            // Both JustUnlocked and Unlocked fall through to the shared completed text.
            if (save.AchievementLockState[ID] == LockState.Locked)
            {
                return string.Empty;
            }

            return COMPLETED_LOC.GetString();
        }

        public virtual string GetTitleForLanguage(int languageIndex)
        {
            return LocManager.Singleton.GetStringForLanguage(_title.ID, languageIndex);
        }

        public virtual string GetDescriptionForLanguage(int languageIndex)
        {
            return LocManager.Singleton.GetStringForLanguage(_description.ID, languageIndex);
        }

        public virtual string EpicStatTresholds => "";
    }
}
