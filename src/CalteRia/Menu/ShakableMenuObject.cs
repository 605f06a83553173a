/*
 * The same square-wave sideways shake as MenuObjectShake, but here the owner's Position2D itself
 * moves around a remembered, rounded rest position. Setup must run first, because Tick, Reset and
 * StopShake use the owner. StopShake or expiry puts the owner back at OwnerInitialPosition2D, so
 * that value must be updated if the owner's rest position changes.
 */
using Microsoft.Xna.Framework;
using CalteRia.Combat;
using CalteRia.Helper;

namespace CalteRia.Menu
{
    public class ShakableMenuObject : IShakable
    {
        private float _timer;
        private float _amplitude;
        private float _halfCycleLength;
        private float _halfCycleTimer;
        private float _dir;

        private MenuObject _owner;

        public bool IsShaking { get { return _timer > 0f; } }

        /// <summary>
        /// An absolute position, not a delta: the rest position plus amplitude times direction,
        /// rounded to whole pixels. Rest 100,40 with amplitude 2 gives 102,40, then 98,40. Before
        /// StartShake, or after Reset, the direction is 0, so this equals the rest position.
        /// </summary>
        public Vector2 Offset { get { return SyrirenMath.GetRound(OwnerInitialPosition2D + (Vector2.UnitX * _amplitude * _dir)); } }

        public Vector2 OwnerInitialPosition2D { get; set; }

        public void Setup(MenuObject owner)
        {
            _owner = owner;
            OwnerInitialPosition2D = SyrirenMath.GetRound(_owner.Position2D);
        }

        public void Reset()
        {
            StopShake();
            _dir = 0f;
        }

        public void StartShake(float duration, float frequency, float amplitude)
        {
            _timer = duration;
            _amplitude = amplitude;
            // Frequency is in full cycles per second; a zero or negative value makes the side flip
            // on every tick.
            _halfCycleLength = frequency > 0 ? (1f / frequency) * 0.5f : 0f;
            _halfCycleTimer = 0f;
            _dir = 1f;
        }

        public void Tick(float deltaTime)
        {
            if (IsShaking)
            {
                _timer -= deltaTime;

                if (_timer > 0f)
                {
                    _owner.Position2D = Offset;

                    _halfCycleTimer += deltaTime;
                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        // Only one half cycle is taken off, so a long frame flips once and carries
                        // the remainder over.
                        _halfCycleTimer -= _halfCycleLength;
                    }
                }
                else
                {
                    StopShake();
                }
            }
        }

        public void StopShake()
        {
            _timer = 0f;
            _owner.Position2D = OwnerInitialPosition2D;
        }
    }
}
