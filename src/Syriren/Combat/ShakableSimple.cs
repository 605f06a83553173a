/*
 * Shakes an animated object sideways for a set time by writing a left or right AnimationOffset,
 * and flips the sign every half period. Setup must supply the owner before StartShake, Tick or
 * StopShake run. Tick must run every frame, and when the time runs out it calls StopShake, which
 * sets the offset back to zero.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using System.Xml.Serialization;

namespace Syriren.Combat
{
    public class ShakableSimple : IShakable
    {

        private float _timer;
        private float _amplitude;
        private float _halfCycleLength;
        private float _halfCycleTimer;
        private float _dir;

        private AnimatedGameObject _owner;

        public bool IsShaking
        {
            get { return _timer > 0f; }
        }

        public void Setup(AnimatedGameObject owner)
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
            // A frequency of 4 gives a half period of 0.125 seconds. Zero or less gives 0, which
            // flips the direction on every tick.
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
                    // The offset is applied before the flip check, so the first half period uses
                    // +amplitude.
                    _owner.AnimationOffset = Vector3.UnitX * _amplitude * _dir;
                    _halfCycleTimer += deltaTime;

                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        // Keeps the time left over past the half period, so uneven frame times
                        // don't drift the rhythm.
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
            _owner.AnimationOffset = Vector3.Zero;
        }
    }
}
