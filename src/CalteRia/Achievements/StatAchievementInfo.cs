/*
 * Achievement that completes when one tracked stat reaches a threshold. UpdateAchievements calls
 * its DoCheck when stats change, and its state string shows progress while it is locked.
 */
using CalteRia.Helper;
using CalteRia.Save;
using CalteRia.Stats;

namespace CalteRia.Achievements
{
    public class StatAchievementInfo : AchievementInfo
    {
        protected int _requirement;
        StatID _statId = StatID.Count;

        /// <summary>
        /// Produces "statID:requirement"; for example, a stat with ID "Kills" and a requirement of
        /// 50 gives "Kills:50".
        /// </summary>
        public override string EpicStatTresholds => $"{StatsManagerBase.Singleton.StatInfo[(int)_statId].ID}:{_requirement}";

        public StatAchievementInfo(string id, StatID statId, int requirement, bool hidden = false) : base(id, hidden)
        {
            _statId = statId;
            _requirement = requirement;
        }

        public override bool DoCheck(StatsAchievementsSave save)
        {
            // The cast to int drops any fractional part of the stat before the comparison.
            if ((int)save.Stats[(int)_statId].GetValue() >= _requirement)
            {
                return true;
            }

            return base.DoCheck(save);
        }

        public override string GetStateString(StatsAchievementsSave save)
        {
            if (save.AchievementLockState[ID] == LockState.Locked)
            {
                int value = (int)save.Stats[(int)_statId].GetValue();
                // Progress is clamped into 0..requirement; for example, 73 with a requirement of
                // 50 shows "50/50", and a negative value shows "0/50".
                value = SyrirenMath.Clamp(value, 0, _requirement);

                return string.Format("{0}/{1}", value, _requirement);
            }

            return base.GetStateString(save);
        }
    }
}
