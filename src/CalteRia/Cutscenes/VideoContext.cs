/*
 * Plays one full-screen video as a game context and then switches to another context. Callers set
 * the static VideoPath and NextContext before Init, which loads the video and registers four state
 * handlers in the order of the States values. Reset starts in Idle, which moves to Playing on its
 * first tick; Playing goes to Done when the media stops, or to Skipping when A or Start is
 * pressed, and Skipping fades to black over half a second before Done. Done stops playback and
 * switches to NextContext, and while the context has focus the renderer is forced to anisotropic
 * clamp sampling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.FX;
using CalteRia.Input;
using CalteRia.Menu;

namespace CalteRia.Cutscenes
{
    public class VideoContext : CalteRia.Context.Context
    {
        /// <summary>
        /// Must be set before Init, which loads the video from this path.
        /// </summary>
        public static string VideoPath = null;
        /// <summary>
        /// Context name that StateDone switches to once the video ends or is skipped.
        /// </summary>
        public static string NextContext = "";

        private const float SKIP_FADE_OUT_DURATION = 0.5f;

        private FSM _fsm = new FSM();

        private Video _video;
        private VideoPlayer _videoPlayer;
        private ColorFadeFX _colorFadeFX = new ColorFadeFX();

        public override bool HasCustomRenderPass => true;

        /// <summary>
        /// The values must match the order of the AddState calls in Init, because states are
        /// selected by their integer value.
        /// </summary>
        private enum States
        {
            Idle,           // 0
            Playing,        // 1
            Skipping,       // 2
            Done            // 3
        }

        public override void Init()
        {
            base.Init();
            // The display shader is off while this context is loaded and is turned back on in
            // Uninit.
            ContextManager.Singleton.DisplayShaderEnabled = false;

            _videoPlayer = new VideoPlayer();
            _video = ContextManager.Singleton.LoadContent<Video>(VideoPath);

            _fsm.Init();
            _fsm.AddState(StateIdle);           // 0
            _fsm.AddState(StatePlaying);        // 1
            _fsm.AddState(StateSkipping);       // 2
            _fsm.AddState(StateDone);           // 3
        }

        public override void Uninit()
        {
            base.Uninit();

            ContextManager.Singleton.DisplayShaderEnabled = true;
            Renderer.Singleton.ForcedSamplerState = null;

            _video = null;
            if (_videoPlayer != null)
            {
                _videoPlayer.Dispose();
                _videoPlayer = null;
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Stops any running playback so the Idle, then Playing, sequence starts the video from
            // a stopped player.
            Renderer.Singleton.ForcedSamplerState = SamplerState.AnisotropicClamp;

            if (_videoPlayer.State != MediaState.Stopped)
                _videoPlayer.Stop();

            _fsm.SetState((int)States.Idle);
        }

        public override void RegainFocus()
        {
            base.RegainFocus();
            // Focus changes toggle the forced sampler state so other contexts render with their
            // own sampling.
            Renderer.Singleton.ForcedSamplerState = SamplerState.AnisotropicClamp;
        }

        public override void LoseFocus()
        {
            base.LoseFocus();
            Renderer.Singleton.ForcedSamplerState = null;
        }

        public override void Render()
        {
            base.Render();

            // Draws only while the player reports Playing. The scale is the smaller of the two
            // screen-to-video ratios, so the frame fits inside the screen: a 1280x1024 video on a
            // 1920x1080 screen gets min(1.5, 1.055) = 1.055, leaving bars at the sides.
            if (_videoPlayer.State == MediaState.Playing)
            {
                Renderer renderer = Renderer.Singleton;

                Texture2D videoTex = _videoPlayer.GetTexture();
                float videoScale = MathHelper.Min(renderer.ScreenSize.X / (float)videoTex.Width, renderer.ScreenSize.Y / (float)videoTex.Height);
                renderer.DrawTexture(videoTex, new Rectangle(0, 0, videoTex.Width, videoTex.Height),
                    renderer.ScreenSize / 2, new Vector2(videoTex.Width / 2, videoTex.Height / 2), 0, videoScale, SpriteEffects.None, Color.White);

                // The fade overlay is drawn after the video so a skip fades the picture itself.
                _colorFadeFX.Render(Vector2.Zero, renderer.ScreenSize);
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The fade advances before the state machine so Skipping reads this frame's fade
            // state.
            _colorFadeFX.Tick(deltaTime);

            _fsm.Tick(deltaTime);
        }

        /// <summary>
        /// Any device pressing A or Start counts as a skip; the index of the device is not used.
        /// </summary>
        public bool CheckSkip()
        {
            ulong someoneIndex;

            SyrirenInputType type = InputManagerBase.Singleton.SomeonePressedA(false, false, out someoneIndex);
            if (type != SyrirenInputType.None)
                return true;

            type = InputManagerBase.Singleton.SomeonePressedStart(false, false, out someoneIndex);
            if (type != SyrirenInputType.None)
                return true;

            return false;
        }

        /// <summary>
        /// The fade is cleared on entry so a new playback starts unfaded, and the first tick moves
        /// on to Playing.
        /// </summary>
        public void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _colorFadeFX.Reset();
                    break;
                case FSM.StateStep.Tick:
                    _fsm.ChangeState((int)States.Playing);
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StatePlaying(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Volume is the product of music volume, video factor and app volume; with
                        // sound disabled the player is also muted.
                        if (AudioManagerBase.NoSound == false )
                            _videoPlayer.Volume = AudioManagerBase.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor * AudioManagerBase.Singleton.AppVolume;
                        else
                        {
                            _videoPlayer.Volume = 0;
                            _videoPlayer.IsMuted = true;
                        }

                        _videoPlayer.Play(_video);
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        // Volume is recomputed every tick so volume changes apply during playback.
                        if (AudioManagerBase.NoSound == false)
                            _videoPlayer.Volume = AudioManagerBase.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor * AudioManagerBase.Singleton.AppVolume;

                        // The skip check comes after the stop check, so both state changes can be
                        // requested in the same tick.
                        if (_videoPlayer.State == MediaState.Stopped)
                            _fsm.ChangeState((int)States.Done);

                        if (CheckSkip())
                            _fsm.ChangeState((int)States.Skipping);
                        break;
                    }
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StateSkipping(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Starts a fade of SKIP_FADE_OUT_DURATION seconds, and the Tick step below
                    // ends it.
                    _colorFadeFX.StartFade(SKIP_FADE_OUT_DURATION);
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (AudioManagerBase.NoSound == false)
                            _videoPlayer.Volume = (1 - _colorFadeFX.CurrentFadeIntensity) * AudioManagerBase.Singleton.FinalMusicVolume * EngineSettings.Singleton.VideoVolumeFactor * AudioManagerBase.Singleton.AppVolume;

                        // Playback is stopped only once the fade is complete, then Done takes
                        // over.
                        if (_colorFadeFX.Fadestate == FadeState.FadedOut)
                        {
                            _videoPlayer.Stop();
                            _fsm.ChangeState((int)States.Done);
                        }
                        break;
                    }
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StateDone(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The context switch uses black with a zero value for its second argument.
                    _videoPlayer.Stop();
                    ContextManager.Singleton.SwitchToContext(NextContext, 0, Color.Black, false, true);
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }
    }
}
