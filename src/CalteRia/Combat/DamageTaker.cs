using CalteRia.Data;
using CalteRia.GameObject;

namespace CalteRia.Combat
{
    /// <summary>
    /// Wraps an IHealthStat and adds hurt rules, timed invulnerability and blinking of the owner.
    /// </summary>
    public class DamageTaker : IDamageTaker, IHealthStat
    {
        /// <summary>
        /// Health holder.
        /// </summary>
        public IHealthStat HealthStat { get; set; } = new HealthStat();

        /// <summary>
        /// If false, internal "hurt" instruction are ignored.
        /// </summary>
        public bool CanBeHurt { get; set; } = true;

        /// <summary>
        /// If true, self-invulnerability procedures will be called after succesful hurting.
        /// </summary>
        public bool InvulnerableOnHurt { get; set; } = true;

        /// <summary>
        /// Blinking visual effect during invulnerability period
        /// </summary>
        public bool BlinkWhenInvulnerable { get; set; } = true;


        /// <summary>
        /// Invulnerability flag
        /// </summary>
        private bool _isInvulnerable = false;

        /// <summary>
        /// Internal invulnerability timer.
        /// </summary>
        private float _invulnerabilityTimer = 0f;

        /// <summary>
        /// Internal timer for the blinking effect.
        /// </summary>
        private float _blinkAccumulatedTime = 0f;

        /// <summary>
        /// Owner.
        /// </summary>
        private AnimatedGameObject _owner = null;


        public DamageTaker()
        {
        }

        #region IHealthStatus

        /// <summary>
        /// Current Health Points.
        /// </summary>
        public int HP { 
            get => HealthStat.HP; 
            set => HealthStat.HP = value; 
        }
        
        /// <summary>
        /// Minimum health points
        /// </summary>
        public int MinHP
        {
            get => HealthStat.MinHP; 
            set => HealthStat.MinHP = value; 
        }

        /// <summary>
        /// Maximum health points
        /// </summary>
        public int MaxHP
        {
            get => HealthStat.MaxHP; 
            set => HealthStat.MaxHP = value; 
        }
        /// <summary>
        /// Zero max HP gives a ratio of 0 instead of dividing by zero; for example 30 of 120 HP
        /// gives 0.25.
        /// </summary>
        public float HPRatio => MaxHP == 0 ? 0f : ((float)HP / MaxHP);
        
        /// <summary>
        /// Death is judged on HP alone, so raising MinHP above zero keeps the holder from dying
        /// through these setters.
        /// </summary>
        public bool IsDead => HP <= 0;
        #endregion

        /// <summary>
        /// Is invulnerable
        /// </summary>
        public bool IsInvulnerable { 
            get => _isInvulnerable; 
            set => _isInvulnerable = value; 
        }

        /// <summary>
        /// Is invulnerable by internal timer.
        /// Can be invulnerable from elsewhere.
        /// </summary>
        public bool IsInvulnerableByInternalTimer => _invulnerabilityTimer > 0f;
        
        /// <summary>
        /// Setups internal references.
        /// </summary>
        /// <param name="owner"></param>
        public void Setup(AnimatedGameObject owner)
        {
            // Tick dereferences the owner once invulnerability is running, so Setup must come
            // before that.
            _owner = owner;
        }

        /// <summary>
        /// Resets the component.
        /// </summary>
        /// <param name="resetHP">resets HP too</param>
        public void Reset(bool resetHP = true)
        {
            // MinHP is forced back to zero so a reset holder can die again.
            MinHP = 0;
            if (resetHP)
            {
                HP = MaxHP;
            }

            CanBeHurt = true;
            // The timer is left as is; with the flag cleared, Tick stops counting it down.
            _isInvulnerable = false;
            _blinkAccumulatedTime = 0f;
            if (_owner != null)
            {
                _owner.InvisibleFromBlinking = false;
            }
        }

        /// <summary>
        /// Ticks the component.
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Tick(float deltaTime)
        {
            // Invulnerability set from outside with no timer never expires here and never blinks.
            if (_isInvulnerable && _invulnerabilityTimer > 0f)
            {
                _invulnerabilityTimer -= deltaTime;
                if (_invulnerabilityTimer <= 0f)
                {
                    _isInvulnerable = false;
                    // Visibility is restored on expiry so the owner is not left hidden mid-blink.
                    _owner.InvisibleFromBlinking = false;
                }
                else
                {
                    if (BlinkWhenInvulnerable)
                    {
                        _blinkAccumulatedTime += deltaTime;
                        if (_blinkAccumulatedTime > EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency)
                        {
                            // Subtracting keeps the leftover time, so blink spacing stays even
                            // with uneven frame times.
                            _blinkAccumulatedTime -= EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency;
                            _owner.InvisibleFromBlinking = !_owner.InvisibleFromBlinking;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes damages.
        /// </summary>
        /// <param name="damage"></param>
        public bool Hurt(int damage)
        {
            // A refused hit returns false and leaves HP untouched.
            if (_isInvulnerable || !CanBeHurt)
            {
                return false;
            }

            HP -= damage;

            // Hurt accepted.
            if (!IsDead && InvulnerableOnHurt)
            {
                StartInvulnerability(EngineSettings.Singleton.DamageTakerInvulnerabilityHurtDuration);
            }
            return true;
        }

        /// <summary>
        /// Hurting directly, ignoring all rules (like not able to hurt, invulnerability, etc...)
        /// </summary>
        /// <param name="damage"></param>
        public void HurtDirect(int damage)
        {
            // Still passes through the HP setter, so the result stays inside MinHP and MaxHP.
            HP -= damage;
        }

        /// <summary>
        /// Start self-invulnerability.
        /// Also start "Hurt" blinking effect.
        /// </summary>
        /// <param name="duration"></param>
        public void StartInvulnerability(float duration)
        {
            _isInvulnerable = true;
            _invulnerabilityTimer = duration;
            _blinkAccumulatedTime = 0f;
        }

        /// <summary>
        /// Player is healed
        /// </summary>
        /// <param name="amount"></param>
        /// <returns>true if healed, false if HP was already at max.</returns>
        public bool Heal(int amount)
        {
            // Negative amounts are passed on unchanged and lower HP, though the result reports
            // false.
            int amountToHeal = amount;
            // Prevents from going over the max hp
            int maximumHeal = MaxHP - HP;
            // Example: 90 of 100 HP healed by 25 adds only 10.
            if (amountToHeal > maximumHeal)
            {
                amountToHeal = maximumHeal;
            }

            HP += amountToHeal;
            return amountToHeal > 0;
        }
    }
}
