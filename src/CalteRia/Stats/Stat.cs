using System;
using System.IO;

namespace CalteRia.Stats
{
    /// <summary>A player statistic: a whole count (Discrete) or a measure (Continuous).</summary>
    [Serializable]
    public class Stat
    {
        public enum StatTypeEnum
        {
            Discrete,
            Continuous
        }

        public Stat(string id, StatTypeEnum statType)
        {
            ID = id;
            StatType = statType;
        }

        public string ID { get; }
        public StatTypeEnum StatType { get; }
        private double _value;

        public double GetValue()
        {
            return StatType == StatTypeEnum.Discrete ? Math.Floor(_value) : _value;
        }

        public void Increment(int amount) => _value += amount;
        public void Increment(float amount) => _value += amount;
        public void Decrement(int amount) => _value = Math.Max(0, _value - amount);
        public void Decrement(float amount) => _value = Math.Max(0, _value - amount);

        public void Reset() => _value = 0;
        public void Write(BinaryWriter writer) => writer.Write(_value);
        public void Read(BinaryReader reader) => _value = reader.ReadDouble();
    }

    /// <summary>The project's stats (one per StatID) and their publication to the platform.</summary>
    public class StatsManagerBase
    {
        private static StatsManagerBase _singleton;
        public static StatsManagerBase Singleton => _singleton ?? (_singleton = new StatsManagerBase());

        protected StatsManagerBase()
        {
            _singleton = this;
        }

        /// <summary>The definition of each stat, indexed by StatID.</summary>
        public System.Collections.Generic.List<Stat> StatInfo { get; } = new System.Collections.Generic.List<Stat>
        {
            new Stat(nameof(StatID.TimePlayed), Stat.StatTypeEnum.Continuous)
        };

        public bool Ready { get; private set; }

        public virtual void Init()
        {
            Ready = true;
        }

        /// <summary>Writes the save's stats out: the save is saved and the platform's stats stored.</summary>
        public virtual void Store(Save.StatsAchievementsSave save)
        {
            save.RequestSave = true;
            if (SteamHelper.Initialized)
                Steamworks.SteamUserStats.StoreStats();
        }
    }
}
