using CalteRia.Graphics.Shaders;

using Microsoft.Xna.Framework;
using CalteRia.Context;
using System;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Base class for defining a fade effect.
    /// </summary>
    public abstract class FadeFX
    {
        private FadeState _fadeState;

        protected float _duration;

        protected float _timer;

        private bool _fadeStateChanged;

        /// <summary>
        /// The current fade state.
        /// </summary>
        public FadeState Fadestate
        {
            get { return _fadeState; }
            private set
            {
                _fadeState = value;
                _fadeStateChanged = true;
            }
        }

        /// <summary>
        /// Whether the fade state has just changed.
        /// </summary>
        /// <remarks>
        /// It is guaranteed to only be true for a single tick.
        /// </remarks>
        public bool FadeStateChanged { get { return _fadeStateChanged; } }


        /// <summary>
        /// Whether the fade is in progress.
        /// </summary>
        public bool IsFading { get { return Fadestate != FadeState.FadedIn && Fadestate != FadeState.FadedOut; } }

        /// <summary>
        /// Current progress of the fade. 1 is faded out, 0 is faded in.
        /// </summary>
        public float Progress
        {
            get
            {
                // A zero duration gives progress 0 instead of dividing by zero.
                if (_duration == 0)
                    return 0;
                // _timer counts down, so progress runs from 1 at the start of a fade to 0 at the
                // end.
                return SyrirenMath.Clamp(_timer / (_duration), 0f, 1f);
            }
        }
        /// <summary>
        /// Current progress of the fade. 0 is faded out, 1 is faded in.
        /// </summary>
        public float CurrentFadeIntensity
        {
            get
            {
                if (ForceFadeIntensity.HasValue)
                    return ForceFadeIntensity.Value;

                switch (Fadestate)
                {
                    case FadeState.FadedOut:
                        return 1;
                    case FadeState.FadingOut:
                        // Progress falls while fading out, so the intensity rises from 0 to 1.
                        return 1 - Progress;
                    case FadeState.FadingIn:
                        return Progress;
                    case FadeState.FadedIn:
                        return 0f;
                    default:
                        return 0f;
                }
            }
        }

        /// <summary>
        /// When set, this overrides the intensity worked out from the state.
        /// </summary>
        public float? ForceFadeIntensity { get; set; }

        /// <summary>
        /// Resets the FadeFX as if it were fresh on startup.
        /// </summary>
        public virtual void Reset()
        {
            _fadeState = FadeState.FadedIn;
            _duration = 0;
            _timer = 0;
            _color = Color.Black;

            _fadeStateChanged = false;
            ForceFadeIntensity = null;
        }

        /// <summary>
        /// Called to update the effect each tick.
        /// </summary>
        /// <param name="deltaTime">The time since the last call to tick.</param>
        public virtual void Tick(float deltaTime)
        {
            // Cleared first, so a state change made during this tick is seen for one tick only.
            _fadeStateChanged = false;

            switch (Fadestate)
            {
                case FadeState.FadingIn:
                case FadeState.FadingOut:
                    _timer -= deltaTime;

                    // At zero the fade finishes; leftover negative time is not carried over.
                    if (_timer <= 0)
                    {
                        Fadestate = Fadestate == FadeState.FadingIn ? FadeState.FadedIn : FadeState.FadedOut;
                    }
                    break;
            }
        }

        /// <summary>
        /// Update the interfacing shader.
        /// </summary>
        /// <param name="shaderData">The interfacing shader.</param>
        public virtual void UpdateShaderData(IShaderData shaderData)
        {
        }
        /// <summary>
        /// Renders the effect.
        /// </summary>
        /// <param name="start">Upper Left bounding point.</param>
        /// <param name="end">Lower right bounding point.</param>
        public virtual void Render(Vector2 start, Vector2 end)
        {
        }

        /// <summary>
        /// Starts the fade over a specified duration.
        /// </summary>
        /// <param name="duration">Duration of the fade.</param>
        public void StartFade(float duration)
        {
            StartFade(duration, Color.Black);
        }

        /// <summary>
        /// Starts the fade over a specific duration with a specific color.
        /// </summary>
        /// <param name="duration">Duration of the fade.</param>
        public virtual void StartFade(float duration, Color color)
        {
            // A zero or negative duration jumps straight to FadedOut with no timed fade.
            if (duration > 0)
            {
                _duration = duration;
                _timer = duration;
                Fadestate = FadeState.FadingOut;
            }
            else
            {
                _fadeStateChanged = true;
                Fadestate = FadeState.FadedOut;
            }
            _color = color;
        }

        /// <summary>
        /// Stops the fade over the default duration.
        /// </summary>
        public void StopFade()
        {
            // Reuses the duration of the last fade; after Reset it is 0, so the fade stops at
            // once.
            StopFade(_duration);
        }

        /// <summary>
        /// Stops the fade over a specific duration.
        /// </summary>
        /// <param name="duration">Duration of the fade.</param>
        public virtual void StopFade(float duration)
        {
            // Editor mode always stops the fade at once, whatever the duration.
            if (duration > 0 && !ContextManager.Singleton.EditorMode)
            {
                Fadestate = FadeState.FadingIn;
                _duration = duration;
                _timer = duration;
            }
            else
            {
                _fadeStateChanged = true;
                Fadestate = FadeState.FadedIn;
            }
        }

        /// <summary>
        /// Stops the fade over a specific duration.
        /// </summary>
        /// <param name="duration">Duration of the fade.</param>
        public virtual void StopFade(float duration, Color color)
        {
            StopFade(duration);
            // The colour is set after the fade starts, so it also applies to the fade-in.
            _color = color;
        }

        protected Color _color = Color.Black;
    }
}
