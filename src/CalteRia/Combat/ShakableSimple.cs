/*
 * Shakes an owner object horizontally by writing to its AnimationOffset. StartShake sets the
 * duration and amplitude and derives a half-cycle length from the frequency. Each Tick then
 * offsets the owner left or right by the amplitude, switching sides every half cycle until the
 * duration runs out. Setup must supply the owner before any start, tick, stop or reset, because
 * all of them write the owner's offset.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;

namespace CalteRia.Combat
{
    public class ShakableSimple : IShakable
    {
        /// <summary>
        /// True if component is shaking.
        /// </summary>
        public bool IsShaking => _timer > 0f;

        private float _timer;

        private float _amplitude;

        private float _halfCycleLength;

        private float _halfCycleTimer;

        private float _dir;
            
        private AnimatedGameObject _owner;


        /// <summary>
        /// Setups internal references.
        /// </summary>
        /// <param name="owner"></param>
        public void Setup(AnimatedGameObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Resets the component
        /// </summary>
        public void Reset()
        {
            StopShake();
            _dir = 0f;
        }

        /// <summary>
        /// Starts shake.
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        public void StartShake(float duration, float frequency, float amplitude)
        {
            _timer = duration;
            _amplitude = amplitude;
            // A half cycle is half the period: frequency 10 gives 0.05 s per side. A frequency of
            // 0 or less gives 0, so the side flips on every tick.
            _halfCycleLength = frequency > 0f ? (1f / frequency) * 0.5f : 0f;
            _halfCycleTimer = 0f;
            _dir = 1f;
            _owner.AnimationOffset = Vector3.Zero;
        }

        public void Tick(float deltaTime)
        {
            if (IsShaking)
            {
                _timer -= deltaTime;
                if (_timer > 0f)
                {
                    // The offset is either plus or minus the full amplitude on X, with nothing in
                    // between.
                    _owner.AnimationOffset = (Vector3.UnitX * _amplitude * _dir);
                    

                    _halfCycleTimer += deltaTime;
                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        // Subtracting keeps the leftover time. With 0.03 s ticks and 0.05 s half
                        // cycles, the flip happens on the second tick with 0.01 s carried over,
                        // and at most one flip happens per tick.
                        _halfCycleTimer -= _halfCycleLength;
                    }
                }
                else
                {
                    // On the tick the timer expires, no new offset is written before StopShake
                    // zeroes it.
                    StopShake();
                }
            }
        }

        /// <summary>
        /// Stops the shake
        /// </summary>
        public void StopShake()
        {
            _timer = 0f;
            _owner.AnimationOffset = Vector3.Zero;
        }
    }
}
