/*
 * Tracks an actor's hit points and the invulnerability window that follows a hit. HP storage is
 * passed on to an IHealthStat, HealthStat by default, so any clamping of values lives there. Hurt
 * subtracts damage unless it is blocked, then may start the timed window. Tick counts the window
 * down, toggles the owner's InvisibleFromBlinking to blink, and clears both when the window ends.
 * Setup must supply the owner first, and the window length and blink interval come from
 * EngineSettings.Singleton.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CalteRia.Data;
using CalteRia.GameObject;
using System.Xml.Serialization;

namespace Syriren.Combat
{
    public class DamageTaker : IDamageTaker, IHealthStat
    {   
        public IHealthStat HealthStat { get; set; } = new HealthStat();           

        public bool CanBeHurt { get; set; } = true;

        public bool InvulnerableOnHurt { get; set; } = true;

        public bool BlinkWhenInvulnerable { get; set; } = true;

        private bool _isInvulnerable = false;
        private float _invulnerabilityTimer = 0f; 
        private float _blinkAccumulatedTime = 0f; 
        private AnimatedGameObject _owner;

        public int HP
        {
            get
            {
                return HealthStat.HP;
            }
            set
            {
                HealthStat.HP = value;
            }
        }

        public int MinHP
        {
            get
            {
                return HealthStat.MinHP;
            }
            set
            {
                HealthStat.MinHP = value;
            }
        }

        public int MaxHP
        {
            get
            {
                return HealthStat.MaxHP;
            }
            set
            {
                HealthStat.MaxHP = value;
            }
        }

        public float HPRatio
        {
            get
            {
                // Guards against division by zero, so a MaxHP of 0 reports 0. HP 30 with MaxHP 120
                // gives 0.25.
                if (MaxHP == 0) return 0;
                return (float)HP / (float)MaxHP;
            }
        }

        public bool IsDead
        {
            // With the default HealthStat, a MinHP above 0 keeps HP from reaching 0, so the actor
            // never reads as dead through Hurt.
            get { return HP <= 0; }
        }

        public bool IsInvulnerable
        {
            get { return _isInvulnerable; }
            set { _isInvulnerable = value; }
        }

        /// <summary>
        /// Need this property because we don't want
        /// the GameObject to be able to stick a damage taker
        /// that has been set to invulnerable.
        /// </summary>
        public bool IsInvulnerableByInternalTimer
        {
            get { return _invulnerabilityTimer > 0f; }
        }

        public void Setup(AnimatedGameObject owner)
        {
            _owner = owner;
        }

        public void Reset()
        {          
            // MinHP is reset before HP so that assigning MaxHP is clamped against the fresh floor
            // of 0.
            MinHP = 0;
            HP = MaxHP;
            CanBeHurt = true;
            _isInvulnerable = false;
            _blinkAccumulatedTime = 0f;
        }

        public void Tick(float deltaTime)
        {            
            // Both conditions are needed. Setting IsInvulnerable directly leaves the timer at 0,
            // so this block skips and the flag stays on until something clears it.
            if (_isInvulnerable && 
                _invulnerabilityTimer > 0f)
            {
                _invulnerabilityTimer -= deltaTime;
                if (_invulnerabilityTimer <= 0f)
                {
                    _isInvulnerable = false;
                    _owner.InvisibleFromBlinking = false;
                }
                else if (BlinkWhenInvulnerable)
                {
                    DoBlinking(deltaTime);
                }
            }                  
        }

        private void DoBlinking(float deltaTime)
        {
            _blinkAccumulatedTime += deltaTime;
            // Toggles once each time the accumulated time passes the interval, and keeps the
            // remainder. With an interval of 0.1 and frames of 0.06, the toggle happens on the
            // second frame with 0.02 carried over.
            if(_blinkAccumulatedTime > EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency)
            {
                _blinkAccumulatedTime -= EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency;
                _owner.InvisibleFromBlinking = !_owner.InvisibleFromBlinking;
            }
        }

        public bool Hurt(int damage)
        {
            // A blocked hit returns false and leaves HP unchanged. Otherwise the result is true
            // even for zero or negative damage, and negative damage raises HP within the stat's
            // clamp.
            if (_isInvulnerable || !CanBeHurt)  // Some objects may be invulnerable
                return false;

            HP -= damage;                     

            // A killing blow starts no invulnerability window.
            if(!IsDead && InvulnerableOnHurt)
                StartInvulnerability();

            return true;
        }

        /// <summary>
        /// Ignores CanBeHurt and invulnerability
        /// </summary>
        public void HurtDirect(int damage)
        {
            // Starts no invulnerability window, whatever InvulnerableOnHurt is set to.
            HP -= damage;
        }

        public void StartInvulnerability()
        {
            _isInvulnerable = true;
            _invulnerabilityTimer = EngineSettings.Singleton.DamageTakerInvulnerabilityDuration;
            _blinkAccumulatedTime = 0f;                    
        }

        /// <summary>
        /// Returns true if the object healed
        /// </summary>
        public bool Heal(int amount)
        {
            int actualHeal = amount;
            int missingHP = MaxHP - HP;

            // Caps the heal at the missing HP. With MaxHP 100, HP 90 and an amount of 25, only 10
            // is added and the result is true. At full HP nothing is added and the result is
            // false.
            if (actualHeal > missingHP)
                actualHeal = missingHP;

            HP += actualHeal;

            return actualHeal > 0;
        }
    }
}
