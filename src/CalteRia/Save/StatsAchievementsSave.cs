using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Achievements;
using CalteRia.Stats;

namespace CalteRia.Save
{
    /// <summary>A save that holds the stats and the lock state of each achievement of its player.</summary>
    [System.Serializable]
    public abstract class StatsAchievementsSave : SaveBase
    {
        protected StatsAchievementsSave()
        {
            Reset();
        }

        [XmlIgnore]
        public virtual bool StatsAndAchievementEnabled => true;

        /// <summary>The state of each achievement, by its ID.</summary>
        [XmlIgnore]
        public Dictionary<string, LockState> AchievementLockState { get; private set; } = new Dictionary<string, LockState>();

        /// <summary>The stats, indexed by StatID.</summary>
        [XmlIgnore]
        public List<Stat> Stats { get; private set; } = new List<Stat>();

        /// <summary>Set when the unlocked achievements are to be checked against the platform.</summary>
        [XmlIgnore]
        public bool ValidateAchievements { get; set; } = true;

        public override void Reset()
        {
            base.Reset();
            AchievementLockState.Clear();
            InitAchievements();
            ResetStats();
        }

        /// <summary>Gives every achievement of the manager a lock state (locked when it has none yet).</summary>
        public void InitAchievements()
        {
            foreach (AchievementInfo achievement in AchievementManagerBase.Singleton.Achievements)
            {
                if (!AchievementLockState.ContainsKey(achievement.ID))
                    AchievementLockState[achievement.ID] = LockState.Locked;
            }
        }

        /// <summary>One stat at zero for each stat of the stats manager.</summary>
        public void ResetStats()
        {
            Stats.Clear();
            foreach (Stat info in StatsManagerBase.Singleton.StatInfo)
                Stats.Add(new Stat(info.ID, info.StatType));
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(AchievementLockState.Count);
            foreach (KeyValuePair<string, LockState> state in AchievementLockState)
            {
                writer.Write(state.Key);
                writer.Write((byte)state.Value);
            }
            writer.Write(Stats.Count);
            foreach (Stat stat in Stats)
                stat.Write(writer);
        }

        public override bool Read(BinaryReader reader, int version)
        {
            if (!base.Read(reader, version))
                return false;
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                AchievementLockState[reader.ReadString()] = (LockState)reader.ReadByte();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                if (i < Stats.Count)
                    Stats[i].Read(reader);
                else
                    reader.ReadDouble();
            }
            ValidateAchievements = true;
            return true;
        }
    }

    /// <summary>The save of the account (its achievements and stats) when there are several save slots.</summary>
    public class UserSave : StatsAchievementsSave
    {
        public UserSave(int playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public override string Filename => "user.sav";
    }
}
