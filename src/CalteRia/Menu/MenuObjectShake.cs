/*
 * Shakes a menu object sideways by switching its RenderOffset between plus and minus amplitude
 * every half cycle until the duration runs out, leaving its position alone. StartShake arms the
 * shake, Tick must run each frame to advance it, and StopShake or expiry sets the offset back to
 * zero.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Menu
{
    public class MenuObjectShake
    {
        private float _timer;
        private float _amplitude;
        private float _halfCycleLength;
        private float _halfCycleTimer;
        private float _dir;

        private readonly MenuObject _owner;

        public bool IsShaking { get { return _timer > 0f; } }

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
            // Frequency is in full cycles per second, so 10 gives 0.05 seconds per side. A zero or
            // negative frequency gives a zero half cycle, and the side then flips on every tick.
            _halfCycleLength = frequency > 0 ? (1f / frequency) * 0.5f : 0f;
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
                    _owner.RenderOffset = Vector2.UnitX * _amplitude * _dir;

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
            _owner.RenderOffset = Vector2.Zero;
        }
    }
}
