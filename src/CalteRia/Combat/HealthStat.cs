/*
 * Holds hit points between a floor and a ceiling. Every write to HP, MinHP or MaxHP re-clamps HP,
 * and both bounds are raised to zero if negative.
 */
using System;
using CalteRia.Helper;

namespace CalteRia.Combat
{
    public class HealthStat : IHealthStat
    {
        /// <summary>
        /// A new instance starts with HP 1, MaxHP 1 and MinHP 0.
        /// </summary>
        private int _hp = 1;
        private int _maxHP = 1;
        private int _minHP = 0;

        public int HP
        {
            get => _hp;
            // If MinHP exceeds MaxHP, the result depends on how SyrirenMath.Clamp handles crossed
            // bounds.
            set => _hp = SyrirenMath.Clamp(value, _minHP, _maxHP);
        }
        public int MinHP
        {
            get => _minHP;
            set
            {
                _minHP = Math.Max(0, value);
                _hp = SyrirenMath.Clamp(_hp, _minHP, _maxHP);
            }
        }
        public int MaxHP
        {
            get => _maxHP;
            set
            {
                // A negative input is stored as 0: MaxHP = -5 stores 0, and HP is then re-clamped
                // against that bound.
                _maxHP = Math.Max(0, value);
                _hp = SyrirenMath.Clamp(_hp, _minHP, _maxHP);
            }
        }
    }
}
