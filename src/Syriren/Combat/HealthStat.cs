/*
 * Stores HP clamped between MinHP and MaxHP, and keeps both bounds at 0 or above. Changing either
 * bound clamps the current HP again at once. A new instance starts with MinHP 0, HP 1 and MaxHP 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Syriren.Combat
{  
    public class HealthStat : IHealthStat
    {
        private int _minHP = 0;
        private int _hp = 1;
        private int _maxHP = 1;

        public int HP 
        { 
            get
            {
                return _hp;
            }
            set
            {
                _hp = SyrirenMath.Clamp(value, _minHP, _maxHP);
            }
        }                

        public int MinHP
        {
            get { return _minHP; }
            set
            {
                _minHP = Math.Max(0, value);                
                // Clamps again after the bound moves: with HP 2, raising MinHP to 5 lifts HP to 5.
                _hp = SyrirenMath.Clamp(_hp, _minHP, _maxHP);
            }
        }    
        
        public int MaxHP 
        { 
            get { return _maxHP; } 
            set 
            {
                _maxHP = Math.Max(0, value);
                // Lowering MaxHP from 10 to 3 while HP is 8 cuts HP to 3. A negative value becomes
                // 0.
                _hp = SyrirenMath.Clamp(_hp, _minHP, _maxHP);
            }
        }
    }
}
