/*
 * Shakes a menu object sideways for a set time by writing a left or right offset to its
 * RenderOffset, and flips the sign every half period. StartShake arms the timers. Tick must run
 * every frame to count down and apply the offset, and when the time runs out it calls StopShake,
 * which puts the offset back to zero.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;

namespace CalteRia
{
    public class MenuObjectShake
    {
        private float _timer;
        private float _amplitude;
        private float _halfCycleLength;
        private float _halfCycleTimer;
        private float _dir;

        private MenuObject _owner;

        public bool IsShaking
        {
            get { return _timer > 0f; }
        }

        public MenuObjectShake(MenuObject owner)
        {            
            _owner = owner;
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
            // Converts a frequency in cycles per second into a half period in seconds, so 10 gives
            // 0.05. A frequency of zero or less gives 0, and because the half-cycle timer then
            // reaches 0 on every tick, the direction flips each frame.
            _halfCycleLength = frequency > 0f ? (1f / frequency) * 0.5f : 0f;
            _halfCycleTimer = 0f;
            _dir = 1f;

            _owner.RenderOffset = Vector2.Zero;
        }

        public void Tick(float deltaTime)
        {
            if (IsShaking)
            {
                _timer -= deltaTime;
                if (_timer > 0f)
                {
                    // The offset is applied before the flip check, so the first half period always
                    // uses +amplitude.
                    _owner.RenderOffset = Vector2.UnitX * _amplitude * _dir;
                    _halfCycleTimer += deltaTime;

                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        // Subtracting keeps the time left over past the half period, so uneven
                        // frame times don't stretch the rhythm. With a 0.05 half period and 0.06
                        // accumulated, 0.01 carries into the next half.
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
            _owner.RenderOffset = Vector2.Zero;
        }
    }
}
