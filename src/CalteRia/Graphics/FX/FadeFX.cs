using CalteRia.Context;
using CalteRia.Graphics.Shaders;
using CalteRia.Helper;
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.FX
{
    /// <summary>
    /// Describes the enumerates the states of a fade process.
    /// </summary>
    public enum FadeState
    {
        /// <summary>
        /// FadedIn means the scene shows with no overlay. FadedOut means full overlay intensity.
        /// </summary>
        FadedIn,
        FadedOut,
        FadingOut,
        FadingIn,
    }

    /// <summary>
    /// Base class for fading in and fading out rendered objects.
    /// </summary>
    public abstract class FadeFX
    {
        #region Data Members

        /// <summary>
        /// The color being rendered by the fade process. Black for FadeOut.
        /// White for FadeIn. Though may be another color provided by the derived class.
        /// </summary>
        protected Color _color = Color.Black;

        /// <summary>
        /// The time, in seconds, the fade process takes.
        /// </summary>
        protected float _duration;

        /// <summary>
        /// How far into the fade process the item is.
        /// Considered complete when it reaches 0.
        /// </summary>
        protected float _timer;

        /// <summary>
        /// Assign through Fadestate rather than this field when the change should be reported
        /// through FadeStateChanged.
        /// </summary>
        private FadeState _fadeState;

        /// <summary>
        /// Whether or not the last fade state has changed or not.
        /// </summary>
        private bool _fadeStateChanged;

        /// <summary>
        /// The current fade state in progress.
        /// </summary>
        public FadeState Fadestate 
        {
            get { return _fadeState; }
            // Every assignment marks a change, even when the new value equals the old one.
            private set { _fadeState = value; _fadeStateChanged = true; }
        }

        /// <summary>
        /// Whether or not the last fade state has changed or not.
        /// </summary>
        public bool FadeStateChanged
        {
            get { return _fadeStateChanged; }
        }

        /// <summary>
        /// Whether or not the fade effect is fading or in a fade state besides
        /// FadedOut.
        /// </summary>
        public bool IsFading
        {
            // True only while a timed transition is running in either direction.
            get { return Fadestate != FadeState.FadedIn && Fadestate != FadeState.FadedOut; }
        }

        /// <summary>
        /// How far into the fade transition the fade process is.
        /// </summary>
        public float Progress
        {
            get
            {
                // Guards the division when no timed fade has been started yet, or after Reset.
                if (_duration == 0)
                {
                    return 0.0f;
                }
                // _timer counts down from _duration to 0, so Progress runs from 1 to 0. For
                // example, duration 2 with timer 0.5 gives 0.25. The clamp hides a timer that went
                // below zero on the last tick.
                return SyrirenMath.Clamp(_timer / _duration, 0.0f, 1.0f);
            }
        }

        /// <summary>
        /// The intensity of the image being rendered by the fade effect right now.
        /// </summary>
        public float CurrentFadeIntensity
        {
            get
            {
                // A forced value wins over every state and is not clamped.
                if (ForceFadeIntensity.HasValue)
                {
                    return ForceFadeIntensity.Value;
                }

                switch(Fadestate)
                {
                    case FadeState.FadedOut:
                        return 1.0f;
                    case FadeState.FadingOut:
                        // Progress falls from 1 to 0, so fading out rises from 0 to 1 intensity
                        // and fading in falls from 1 to 0.
                        return 1.0f - Progress;
                    case FadeState.FadingIn:
                        return Progress;
                    case FadeState.FadedIn:
                        return 0.0f;
                }
                // Reached only for values outside the declared states.
                return 0.0f;
            }
        }

        /// <summary>
        /// Overrides the fading intensity no matter what the state of the fade is.
        /// </summary>
        public float? ForceFadeIntensity { get; set; }

        #endregion Data Members

        #region Public Methods

        /// <summary>
        /// Resets all data members of the fade effect.
        /// </summary>
        public virtual void Reset()
        {
            // Writes the field directly so that Reset does not raise FadeStateChanged.
            _fadeState = FadeState.FadedIn;
            _duration = 0.0f;
            _timer = 0.0f;
            _color = Color.Black;
            _fadeStateChanged = false;
            ForceFadeIntensity = null;
        }

        /// <summary>
        /// Called each update to update the fade effect.
        /// Updates the time left in the effect and sets the fade state to
        /// FadedIn or FadedOut when the time runs out.
        /// </summary>
        /// <param name="deltaTime">The delta time of the current update loop.</param>
        public virtual void Tick(float deltaTime)
        {
            // The change flag lasts until the next Tick only. A state set by StartFade or StopFade
            // is visible from that call until this line runs again.
            _fadeStateChanged = false;
            if (Fadestate == FadeState.FadingIn ||
                Fadestate == FadeState.FadingOut)
            {
                _timer -= deltaTime;
                // The state switches on the tick where the timer reaches or passes zero. Any
                // overshoot is not carried over.
                if (_timer <= 0.0f)
                {
                    // Whether the fade state is now either FadedIn or FadedOut.
                    Fadestate = Fadestate == FadeState.FadingIn ?
                                             FadeState.FadedIn :
                                             FadeState.FadedOut;
                }
            }
        }

        /// <summary>
        /// Updates the shader data with the fade effect's information.
        /// </summary>
        /// <param name="shaderData">The shader data to update.</param>
        public virtual void UpdateShaderData(IShaderData shaderData)
        {
        }

        /// <summary>
        /// Base render function. Needs to be called within the rendering stage of an update loop
        /// so the fade progress is up to date.
        /// </summary>
        /// <param name="start">The location to start rendering.</param>
        /// <param name="end">The end position(bottom right) location to render.</param>
        public virtual void Render(Vector2 start, Vector2 end)
        {
        }

        /// <summary>
        /// Begins the fade process from FadedIn to FadedOut, or FadedOut to FadedIn,
        /// or keeping state if it is currently a fade mid-process.
        /// </summary>
        /// <param name="duration">How long the fade will take to complete.</param>
        public void StartFade(float duration)
        {
            StartFade(duration, Color.Black);
        }

        /// <summary>
        /// Begins the fade process from FadedIn to FadedOut, or FadedOut to FadedIn,
        /// or keeping state if it is currently a fade mid-process.
        /// </summary>
        /// <param name="duration">How long the fade will take to complete.</param>
        /// <param name="color">The color being rendered during the fade.</param>
        public virtual void StartFade(float duration, Color color)
        {
            // Always restarts a full fade out from zero intensity, even in the middle of a fade. A
            // duration of zero or less jumps straight to FadedOut.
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
            // The color is applied in both branches, after the state change.
            _color = color;
        }

        /// <summary>
        /// Stops the fade by resetting fade proccess variables and
        /// setting the fade state to FadedIn.
        /// Will instead attempt to fade in smoothly if duration > 0.0f.
        /// </summary>
        public void StopFade()
        {
            // Reuses the last fade duration. After Reset that duration is 0, so the scene snaps
            // back at once.
            StopFade(_duration);
        }

        /// <summary>
        /// Stops the fade by resetting fade proccess variables and
        /// setting the fade state to FadedIn.
        /// Will instead attempt to fade in smoothly if duration > 0.0f.
        /// </summary>
        /// <param name="duration">How long to take to complete the fade.
        /// If duration is greater than 0.0f stops the current fade in progress,
        /// or resets a finished fade to gradually fade from black to the image.
        /// </param>
        public virtual void StopFade(float duration)
        {
            // In editor mode the fade always snaps to FadedIn, whatever the duration.
            if (duration > 0.0f && !ContextManager.Singleton.EditorMode)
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
        /// Stops the fade by resetting fade proccess variables and
        /// setting the fade state to FadedIn.
        /// Will instead attempt to fade in smoothly if duration > 0.0f.
        /// </summary>
        /// <param name="duration">How long to take to complete the fade.
        /// If duration is greater than 0.0f stops the current fade in progress,
        /// or resets a finished fade to gradually fade from black to the image.
        /// </param>
        /// <param name="color">The color being rendered during the fade.</param>
        public virtual void StopFade(float duration, Color color)
        {
            StopFade(duration);
            // Set after StopFade(duration), which leaves the color untouched, so this color is
            // used for the fade in.
            _color = color;
        }

        #endregion Public Methods
    }
}
