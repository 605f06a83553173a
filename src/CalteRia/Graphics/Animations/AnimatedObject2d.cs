using Microsoft.Xna.Framework;
using CalteRia.Helper;
using System;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Context;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Animations
{
    public class AnimatedObject2d
    {
        #region Variables
        private static readonly float DelayEpsilon = 0.00001f;

        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        private int _currentFrame;
        private int _currentAnimationID;
        private int _currentAnimationTexture;
        private float _currentTimeInAnim;
        private float _blinkTimer;
        private int _blinkOriginalTexture;
        private Color _blinkOriginalColor = Color.White;
        private AnimatedObject2d.BlinkTypes _blinkType;
        private bool _playReversed;
        private bool _hasJustChangedFramed;
        private string _animationSetPath = "";
        #endregion Variables

        #region P R O P E R T I E S
        public bool EnableAnimationMessages { get; set; } = true;

        public AnimatedObject2d()
        {
            AnimatedObject2d animatedObject2d = this;
            this.PlaySpeed = 1f;
            this.Visible = true;
            animatedObject2d.Position2D = Vector2.Zero;
            animatedObject2d.HasJustChangedFrame = false;
            animatedObject2d.HorizontalFlipped = false;
            animatedObject2d.VerticalFlipped = false;
            animatedObject2d.Delay = 0f;
            animatedObject2d.Finished = false;
            animatedObject2d.IsBlinking = false;
            animatedObject2d.AnimColor = Color.White;
            animatedObject2d.IsVisibleOnScreen = true;
            animatedObject2d.IsAudibleOnScreen = true;
            animatedObject2d.AnimationData = null;
            animatedObject2d.AlignScreen = false;
            animatedObject2d.OverrideTexture = null;
            animatedObject2d.Scale = 1f;
        }

        public bool AlignScreen { get; set; }

        public float PlaySpeed { get; set; }

        public Texture2D OverrideTexture { get; set; }

        public AnimatedObject2dData AnimationData { get; set; }

        public event EventHandler<AnimMessageEventArgs> AnimMessageTriggered;
        public bool AudioMessageEnabled { get; set; }
        public Color AnimColor { get; set; }
        public bool IsVisibleOnScreen { get; set; }
        public bool IsAudibleOnScreen { get; set; }
        public bool IsBlinking { get; private set; }
        public bool Ready
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData != null;
            }
        }

        public float BlinkTime { get; set; }

        public int BlinkTexture { get; set; }

        public Color BlinkColor { get; set; }

        /// <summary>
        /// Switching blink type puts back whatever the old type had swapped: the original texture
        /// for TextureSwap, the original colour for ColorSwap. It then saves the current value for
        /// the new type. Setting the same type again re-captures the current texture or colour,
        /// which may be the blink value if a blink phase is active.
        /// </summary>
        public AnimatedObject2d.BlinkTypes BlinkType
        {
            get
            {
                return this._blinkType;
            }

            set
            {
                AnimatedObject2d animatedObject2d = this;
                if (this._blinkType == AnimatedObject2d.BlinkTypes.TextureSwap && value != AnimatedObject2d.BlinkTypes.TextureSwap)
                    this._currentAnimationTexture = this._blinkOriginalTexture;
                else if (this._blinkType == AnimatedObject2d.BlinkTypes.ColorSwap && value != AnimatedObject2d.BlinkTypes.ColorSwap)
                    animatedObject2d.AnimColor = this._blinkOriginalColor;
                this._blinkType = value;
                if (this._blinkType == AnimatedObject2d.BlinkTypes.TextureSwap)
                    this._blinkOriginalTexture = this._currentAnimationTexture;
                else if (this._blinkType == AnimatedObject2d.BlinkTypes.ColorSwap)
                    this._blinkOriginalColor = animatedObject2d.AnimColor;
                // Each type change restarts the blink in its off phase. For Visibility this hides
                // the object until the first toggle, because VisibleAndRendered needs IsBlinking.
                animatedObject2d.IsBlinking = false;
                this._blinkTimer = 0.0f;
            }
        }

        public Texture2D Texture
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData.Textures[0];
            }
        }

        /// <summary>
        /// Elapsed time within the animation, using the same model as Tick. A null CurrentFrame
        /// makes this throw.
        /// </summary>
        public float CurrentTimeInAnimation
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return this._currentTimeInAnim + animatedObject2d.CurrentFrame.Duration - animatedObject2d.Delay;
            }
        }

        public string AnimationSetPath
        {
            get
            {
                return this._animationSetPath;
            }

            set
            {
                AnimatedObject2d animatedObject2d = this;
                this._animationSetPath = value;
                if (string.IsNullOrEmpty(value))
                    return;
                animatedObject2d.SetAnimationData(this.LoadAnimationData());
            }
        }

        public AnimatedObject2dData LoadAnimationData()
        {
            return AnimatedObject2dData.Load(this._animationSetPath);
        }

        public bool Paused { get; set; }

        public bool Finished { get; private set; }

        public float Delay { get; set; }

        /// <summary>
        /// Negative ids and ids beyond the animation count both fall back to animation 0. The
        /// warning is skipped in editor mode. A negative id only sets the field: the frame, timing
        /// and Finished are left untouched and no messages fire.
        /// </summary>
        public int CurrentAnimationID
        {
            get
            {
                return this._currentAnimationID;
            }

            set
            {
                AnimatedObject2d animatedObject2d = this;
                if (value < 0)
                {
                    this._currentAnimationID = 0;
                    if (ContextManager.Singleton.EditorMode)
                        return;
                    AnimatedObject2d._log.Warn("Animation id '{0}' is not valid for animation project '{1}'.", (object)value, (object)PathManager.GetFolderSafe(animatedObject2d.AnimationSetPath));
                }
                else
                {
                    // With no data loaded, a non-negative id is ignored and not stored.
                    if (animatedObject2d.AnimationData == null)
                        return;
                    // Any valid assignment unpauses the object and makes it visible, even when the
                    // id is unchanged.
                    animatedObject2d.Paused = false;
                    this.Visible = true;
                    // The previous name is captured before the id changes so the debug log can
                    // show the old and new animation.
                    string s = GameInfoBase.DebugAnims && animatedObject2d.CurrentAnimationID >= 0 ? animatedObject2d.CurrentAnimationName : "";
                    // Setting the same id again does not restart playback. Reset and
                    // SetAnimationData write -1 into the field first to force this branch.
                    if (this._currentAnimationID != value)
                    {
                        if (animatedObject2d.AnimationData.Animations.Count <= value)
                        {
                            this._currentAnimationID = 0;
                            if (!ContextManager.Singleton.EditorMode)
                                AnimatedObject2d._log.Warn("Animation id '{0}' is not valid for animation project '{1}' which contains {2} animations.", (object)value, (object)PathManager.GetFolderSafe(animatedObject2d.AnimationSetPath), (object)animatedObject2d.AnimationData.Animations.Count);
                        }
                        else
                            this._currentAnimationID = value;
                        // Changing animation always resets to forward play from frame 0.
                        // Per-animation flags are copied in, and Delay is loaded with the first
                        // frame's duration.
                        this._playReversed = false;
                        this._currentFrame = 0;
                        this._currentTimeInAnim = 0.0f;
                        animatedObject2d.Finished = false;
                        animatedObject2d.CycleOnLastFrame = animatedObject2d.AnimationData.Animations[this._currentAnimationID].CycleOnLastFrame;
                        animatedObject2d.FreezeOnAllowedFrames = animatedObject2d.AnimationData.Animations[this._currentAnimationID].FreezeOnAllowedFrames;
                        animatedObject2d.Delay = animatedObject2d.CurrentFrame.Duration;
                        // Set last so the new animation's first-frame messages fire once the id
                        // and frame are consistent.
                        animatedObject2d.HasJustChangedFrame = true;
                        if (!GameInfoBase.DebugAnims)
                            return;
                        // This logs Animations[value] using the requested id. If the id was out of
                        // range, that index is beyond the list.
                        AnimatedObject2d._log.Debug("[ANIM] Anim change - was {0}, requested {1} ({2}), current {3}", (object)s, (object)animatedObject2d.AnimationData.Animations[value].Name, (object)value, (object)animatedObject2d.CurrentAnimationName);
                    }
                }
            }
        }

        public AnimatedObject2dData.Animation CurrentAnimation
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData == null ? null : animatedObject2d.AnimationData.Animations[animatedObject2d.CurrentAnimationID];
            }
        }

        public string CurrentAnimationName
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData == null ? "" : animatedObject2d.CurrentAnimation.Name;
            }

            set
            {
                AnimatedObject2d animatedObject2d = this;
                animatedObject2d.CurrentAnimationID = animatedObject2d.GetAnimationByName(value);
            }
        }

        public int AnimationCount
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData != null ? animatedObject2d.AnimationData.Animations.Count : 0;
            }
        }

        /// <summary>
        /// The id is checked against palette rows when a palette texture exists, otherwise against
        /// the texture list. Anything out of range becomes 0, and with no data the value is
        /// ignored.
        /// </summary>
        public int CurrentAnimationTextureID
        {
            get
            {
                return this._currentAnimationTexture;
            }

            set
            {
                AnimatedObject2d animatedObject2d = this;
                if (animatedObject2d.AnimationData == null)
                    return;
                if (animatedObject2d.AnimationData.PaletteTexture != null)
                    this._currentAnimationTexture = 0 <= value && value < animatedObject2d.AnimationData.PaletteTexture.Height ? value : 0;
                else
                    this._currentAnimationTexture = 0 <= value && value < animatedObject2d.AnimationData.Textures.Count ? value : 0;
            }
        }

        public int AnimationTextureIDMax
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                if (animatedObject2d.AnimationData == null)
                    return 0;
                return animatedObject2d.AnimationData.PaletteTexture != null ? animatedObject2d.AnimationData.PaletteTexture.Height - 1 : animatedObject2d.AnimationData.Textures.Count - 1;
            }
        }

        /// <summary>
        /// With a palette texture the lowest selectable id is 1. Without one it is 0.
        /// </summary>
        public int AnimationTextureIDMin
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                if (animatedObject2d.AnimationData == null)
                    return 0;
                return animatedObject2d.AnimationData.PaletteTexture == null ? 0 : 1;
            }
        }

        public float CurrentAnimationDuration
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.GetAnimationDuration(animatedObject2d.CurrentAnimationID);
            }
        }

        public int CurrentFrameID
        {
            get
            {
                return this._currentFrame;
            }

            // The frame is clamped into the current animation, and _currentTimeInAnim is rebuilt
            // as the sum of the earlier frames' durations. Delay is not touched, and no frame
            // messages fire.
            set
            {
                AnimatedObject2d animatedObject2d1 = this;
                this._currentFrame = SyrirenMath.Clamp(value, 0, animatedObject2d1.CurrentAnimationFrameCount - 1);
                this._currentTimeInAnim = 0.0f;
                for (int index = 0; index < this._currentFrame; ++index)
                    this._currentTimeInAnim += animatedObject2d1.AnimationData.Animations[this._currentAnimationID].Frames[index].Duration;
            }
        }

        public int CurrentAnimationFrameCount
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.AnimationData != null ? animatedObject2d.CurrentAnimation.Frames.Count : 0;
            }
        }

        /// <summary>
        /// Returns null when there is no data or the frame index is out of range. Callers that
        /// dereference it without a check depend on a loaded, non-empty animation.
        /// </summary>
        public AnimatedObject2dData.Frame CurrentFrame
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                return animatedObject2d.CurrentAnimation == null || animatedObject2d.CurrentFrameID < 0 || animatedObject2d.CurrentFrameID >= animatedObject2d.CurrentAnimation.Frames.Count ? (AnimatedObject2dData.Frame)null : animatedObject2d.CurrentAnimation.Frames[animatedObject2d.CurrentFrameID];
            }
        }

        public bool CycleOnLastFrame { get; set; }

        public bool FreezeOnAllowedFrames { get; set; }

        public bool HorizontalFlipped { get; set; }

        public bool VerticalFlipped { get; set; }

        /// <summary>
        /// Setting this to true runs the current frame's messages right away. Every path that
        /// enters a frame therefore fires its events and sounds exactly once, at that moment.
        /// </summary>
        public bool HasJustChangedFrame
        {
            get
            {
                return this._hasJustChangedFramed;
            }

            private set
            {
                AnimatedObject2d animatedObject2d = this;
                // The field is written before messages are processed, so a handler reading
                // HasJustChangedFrame sees true.
                this._hasJustChangedFramed = value;
                if (!value || animatedObject2d.CurrentFrame == null)
                    return;
                animatedObject2d.ProcessAnimationMessages(animatedObject2d.CurrentFrame);
            }
        }

        public virtual bool Visible { get; set; }

        public virtual bool VisibleAndRendered
        {
            get
            {
                AnimatedObject2d animatedObject2d = this;
                // With Visibility blinking, the object is drawn only during the blink phase. Every
                // other type leaves drawing to Visible alone.
                return this.Visible && (animatedObject2d.BlinkType != AnimatedObject2d.BlinkTypes.Visibility || animatedObject2d.IsBlinking);
            }
        }

        public Vector2 Position2D { get; private set; }

        public float Rotation { get; set; }

        public float Scale { get; set; }

        public bool IsPlayingReversed
        {
            get
            {
                return this._playReversed;
            }
        }
        #endregion P R O P E R T I E S

        #region M E T H O D S
        public void Init()
        {
            AnimatedObject2d animatedObject2d = this;
            this.Visible = true;
            animatedObject2d.BlinkType = AnimatedObject2d.BlinkTypes.None;
            animatedObject2d.BlinkTexture = 0;
            animatedObject2d.BlinkColor = Color.White;
            animatedObject2d.BlinkTime = 0.1f;
            this._playReversed = false;
            animatedObject2d.AudioMessageEnabled = true;
            if (animatedObject2d.AnimationData != null)
            {
                animatedObject2d.AnimationData.Init();
            }
            else
            {
                AnimatedObject2d._log.Warn("Could not init animation data for anim set '{0}' since it's not loaded yet.", (object)animatedObject2d.AnimationSetPath);
            }

        }

        public void Uninit()
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.ClearAnimMessageHandler();
        }

        /// <summary>
        /// Messages are switched off around the forced restart so a reset does not replay the first
        /// frame's events or sounds.
        /// </summary>
        public void Reset()
        {
            AnimatedObject2d animatedObject2d = this;
            bool animationMessages = animatedObject2d.EnableAnimationMessages;
            animatedObject2d.EnableAnimationMessages = false;
            // This keeps the current animation, turning a negative id into 0. Writing -1 first
            // makes the setter treat it as a change and restart from frame 0.
            int num = SyrirenMath.Clamp(this._currentAnimationID, 0, int.MaxValue);
            this._currentAnimationID = -1;
            animatedObject2d.CurrentAnimationID = num;
            animatedObject2d.EnableAnimationMessages = animationMessages;
            animatedObject2d.AnimColor = Color.White;
            animatedObject2d.BlinkType = AnimatedObject2d.BlinkTypes.None;
            animatedObject2d.BlinkTexture = 0;
            animatedObject2d.BlinkColor = Color.White;
            animatedObject2d.BlinkTime = 0.1f;
            animatedObject2d.Scale = 1f;
            animatedObject2d.HorizontalFlipped = false;
            animatedObject2d.VerticalFlipped = false;
            animatedObject2d.Rotation = 0.0f;
            animatedObject2d.PlaySpeed = 1f;
        }

        /// <summary>
        /// Frame and time are cleared before the id is re-applied. The old id is clamped to the new
        /// data's range, so a smaller set does not trigger the invalid-id warning.
        /// </summary>
        public void SetAnimationData(AnimatedObject2dData data)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.AnimationData = data;
            this._currentFrame = 0;
            this._currentTimeInAnim = 0.0f;
            if (animatedObject2d.AnimationData != null)
            {
                int num = SyrirenMath.Clamp(this._currentAnimationID, 0, animatedObject2d.AnimationData.Animations.Count - 1);
                // As in Reset, -1 forces a full restart of the animation. Here messages are not
                // suppressed, so the first frame's cues fire.
                this._currentAnimationID = -1;
                animatedObject2d.CurrentAnimationID = num;
            }
            // This starts on the lowest valid texture id. With a palette texture that is 1,
            // otherwise 0.
            animatedObject2d.CurrentAnimationTextureID = animatedObject2d.AnimationTextureIDMin;
            // Delay is cleared after the restart set it, so the first Tick expires at once and
            // advances past frame 0. Finished is cleared too.
            animatedObject2d.Delay = 0.0f;
            animatedObject2d.Finished = false;
        }

        /// <summary>
        /// String messages go to AnimMessageTriggered subscribers. Audio messages play only when
        /// audio is enabled, the object is Visible and audible, and the context is not loading.
        /// EnableAnimationMessages set to false suppresses both kinds.
        /// </summary>
        private void ProcessAnimationMessages(AnimatedObject2dData.Frame frame)
        {
            AnimatedObject2d animatedObject2d = this;
            if (!animatedObject2d.EnableAnimationMessages || frame == null)
                return;
            for (int index = 0; index < frame.Messages.Count; ++index)
            {
                AnimationMessage message = frame.Messages[index];
                if (message is AnimationStringMessage)
                {
                    if (this.AnimMessageTriggered != null)
                    {
                        AnimMessageEventArgs e = new AnimMessageEventArgs(((AnimationStringMessage)message).Data);
                        this.AnimMessageTriggered((object)this, e);
                    }
                }
                else if (message is AnimationAudioMessage && animatedObject2d.AudioMessageEnabled && (this.Visible && animatedObject2d.IsAudibleOnScreen) && !ContextManager.Singleton.Loading)
                {
                    AnimationAudioMessage animationAudioMessage = (AnimationAudioMessage)message;
                    AudioManager.Singleton.PlaySound(animationAudioMessage.SndID, -1);
                }
            }
        }

        public void ClearAnimMessageHandler()
        {
            this.AnimMessageTriggered = (EventHandler<AnimMessageEventArgs>)null;
        }

        public void SetPosition(Vector2 pos)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.Position2D = pos;
        }

        public void SetPosition(Vector3 pos)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.Position2D = SyrirenMath.To2D(pos);
        }

        /// <summary>
        /// Packet layout: a bool "present" flag, then rotation, both flip flags, animation id and
        /// frame id as Int16, the reverse flag, and the blink type as a byte. Blink state follows
        /// only when the type is not None. ReadPacket must read in exactly this order.
        /// </summary>
        public void WritePacket(BinaryWriter packetWriter)
        {
            AnimatedObject2d animatedObject2d = this;
            packetWriter.Write(this.Visible && animatedObject2d.AnimationData != null);
            if (!this.Visible || animatedObject2d.AnimationData == null)
                return;
            packetWriter.Write(animatedObject2d.Rotation);
            packetWriter.Write(animatedObject2d.HorizontalFlipped);
            packetWriter.Write(animatedObject2d.VerticalFlipped);
            packetWriter.Write((short)animatedObject2d.CurrentAnimationID);
            packetWriter.Write((short)animatedObject2d.CurrentFrameID);
            packetWriter.Write(this._playReversed);
            packetWriter.Write((byte)this._blinkType);
            if (this._blinkType == AnimatedObject2d.BlinkTypes.None)
                return;
            // The original texture is sent as one byte, so ids above 255 wrap.
            packetWriter.Write(this._blinkOriginalColor.PackedValue);
            packetWriter.Write((byte)this._blinkOriginalTexture);
            packetWriter.Write(animatedObject2d.IsBlinking);
            packetWriter.Write(this._blinkTimer);
        }

        /// <summary>
        /// All fields are always read so the stream stays aligned. With `ignore`, nothing is
        /// applied, including Visible.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader, bool ignore = false)
        {
            AnimatedObject2d animatedObject2d = this;
            bool boolean = packetReader.ReadBoolean();
            if (!ignore)
                this.Visible = boolean;
            if (!boolean)
                return;
            float single = packetReader.ReadSingle();
            bool flag1 = packetReader.ReadBoolean();
            bool flag2 = packetReader.ReadBoolean();
            short num1 = packetReader.ReadInt16();
            short num2 = packetReader.ReadInt16();
            bool flag3 = packetReader.ReadBoolean();
            uint num3 = 0;
            byte num4 = 0;
            bool flag4 = false;
            float num5 = 0.0f;
            AnimatedObject2d.BlinkTypes blinkTypes = (AnimatedObject2d.BlinkTypes)packetReader.ReadByte();
            if (blinkTypes != AnimatedObject2d.BlinkTypes.None)
            {
                num3 = packetReader.ReadUInt32();
                num4 = packetReader.ReadByte();
                flag4 = packetReader.ReadBoolean();
                num5 = packetReader.ReadSingle();
            }
            if (ignore)
                return;
            int currentFrameId = animatedObject2d.CurrentFrameID;
            int currentAnimationId = animatedObject2d.CurrentAnimationID;
            animatedObject2d.Rotation = single;
            animatedObject2d.HorizontalFlipped = flag1;
            animatedObject2d.VerticalFlipped = flag2;
            // The animation is applied before the frame, because the id setter resets the frame to
            // 0. Applying the frame first would lose it.
            bool animationMessages = animatedObject2d.EnableAnimationMessages;
            animatedObject2d.EnableAnimationMessages = false;
            animatedObject2d.CurrentAnimationID = (int)num1;
            animatedObject2d.EnableAnimationMessages = animationMessages;
            animatedObject2d.CurrentFrameID = (int)num2;
            this._playReversed = flag3;
            // The field is written directly, not through the BlinkType setter, so the swapped
            // texture or colour is not restored and the blink timer keeps the received value.
            this._blinkType = blinkTypes;
            if (this._blinkType != AnimatedObject2d.BlinkTypes.None)
            {
                this._blinkOriginalColor.PackedValue = num3;
                this._blinkOriginalTexture = (int)num4;
                animatedObject2d.IsBlinking = flag4;
                this._blinkTimer = num5;
            }
            // Messages are re-fired only when the frame moved forward or the animation changed.
            // Backward moves, such as a loop wrap or reverse play, fire nothing on the receiving
            // side.
            animatedObject2d.HasJustChangedFrame = currentFrameId < animatedObject2d.CurrentFrameID || currentAnimationId != animatedObject2d.CurrentAnimationID;
        }

        /// <summary>
        /// The elapsed part is rebuilt from the frame sums instead of read from _currentTimeInAnim.
        /// Example: frames of 0.1 and 0.3, on frame 1 with Delay 0.1, gives (0.1 + 0.2) / 0.4 =
        /// 0.75. A zero total duration divides by zero.
        /// </summary>
        public float GetCurrentAnimTimeRatio()
        {
            AnimatedObject2d animatedObject2d = this;
            float animationDuration = animatedObject2d.GetAnimationDuration(animatedObject2d.CurrentAnimationID);
            float num1 = animatedObject2d.CurrentFrame.Duration - (float)animatedObject2d.Delay;
            for (int index = 0; index < animatedObject2d.CurrentFrameID; ++index)
            {
                num1 += animatedObject2d.AnimationData.Animations[animatedObject2d.CurrentAnimationID].Frames[index].Duration;
            }
            return num1 / animationDuration;
        }

        /// <summary>
        /// Returns the first frame whose cumulative end time is past `time`. Example: durations
        /// 0.1, 0.2 and t = 0.15 give frame 1. Times beyond the end clamp to the last frame, and
        /// negative times give frame 0.
        /// </summary>
        public int GetFrameIDAtTime(float time)
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData.Animation currentAnimation = animatedObject2d.CurrentAnimation;
            for (int index = 0; index < currentAnimation.Frames.Count; ++index)
            {
                time -= currentAnimation.Frames[index].Duration;
                if ((double)time < 0.0)
                    return index;
            }
            return currentAnimation.Frames.Count - 1;
        }

        public void Play(string anim)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.CurrentAnimationName = anim;
        }

        /// <summary>
        /// The messages of the restart frame fire before Delay is set. Reverse play restarts from
        /// the last frame.
        /// </summary>
        public void Replay(bool resetReversed = false)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.CurrentFrame == null)
                return;
            if (resetReversed)
                this._playReversed = false;
            this._currentFrame = this._playReversed ? animatedObject2d.CurrentAnimationFrameCount - 1 : 0;
            animatedObject2d.HasJustChangedFrame = true;
            this._currentTimeInAnim = 0.0f;
            this.Visible = true;
            animatedObject2d.Paused = false;
            animatedObject2d.Finished = false;
            animatedObject2d.Delay = animatedObject2d.CurrentFrame.Duration;
        }

        public void Stop()
        {
            AnimatedObject2d animatedObject2d = this;
            this.Visible = false;
            animatedObject2d.Paused = true;
        }

        public void Resume()
        {
            AnimatedObject2d animatedObject2d = this;
            this.Visible = true;
            animatedObject2d.Paused = false;
        }

        public virtual void Tick(float deltaTime)
        {
            AnimatedObject2d animatedObject2d = this;
            // The blink timer keeps running while the animation is paused or has no data. Blink
            // toggling does not depend on frame playback.
            if (animatedObject2d.BlinkType != AnimatedObject2d.BlinkTypes.None)
            {
                this._blinkTimer += deltaTime;
                // The comparison is strict, and the timer resets to 0 instead of carrying the
                // overshoot. Each half-period is therefore at least BlinkTime and grows by up to
                // one tick per toggle.
                if ((double)this._blinkTimer > (double)animatedObject2d.BlinkTime)
                {
                    animatedObject2d.IsBlinking = !animatedObject2d.IsBlinking;
                    this._blinkTimer = 0.0f;
                    switch (animatedObject2d.BlinkType)
                    {
                        case AnimatedObject2d.BlinkTypes.TextureSwap:
                            this._currentAnimationTexture = animatedObject2d.IsBlinking ? animatedObject2d.BlinkTexture : this._blinkOriginalTexture;
                            break;
                        case AnimatedObject2d.BlinkTypes.ColorSwap:
                            AnimatedObject2d animatedObject2d1 = this;
                            animatedObject2d1.AnimColor = animatedObject2d.IsBlinking ? animatedObject2d.BlinkColor : this._blinkOriginalColor;
                            break;
                    }
                }
            }
            // This is cleared every tick before the frame advance runs, so HasJustChangedFrame is
            // true for exactly one tick per frame change. Clearing it with false never fires
            // messages.
            animatedObject2d.HasJustChangedFrame = false;
            if (animatedObject2d.Paused || animatedObject2d.AnimationData == null)
                return;
            // Finished is only true for the single tick after the end is reached. Without
            // CycleOnLastFrame, the next expiry sees the saved flag and wraps to the first frame
            // (or to the last frame when reversed). So a looping animation holds its end frame for
            // one more frame duration before it restarts.
            bool finished = animatedObject2d.Finished;
            animatedObject2d.Finished = false;
            // PlaySpeed scales the countdown. At 2 a frame of 0.1 lasts 0.05 of real time. At 0
            // the frame never ends, and a negative value makes Delay grow.
            animatedObject2d.Delay -= (float)((double)deltaTime * (double)animatedObject2d.PlaySpeed);
            // The epsilon stops float drift from leaving a tiny positive remainder that would cost
            // one extra tick. Any Delay under 0.00001 counts as expired.
            if ((double)animatedObject2d.Delay >= (double)AnimatedObject2d.DelayEpsilon)
                return;
            animatedObject2d.Delay = 0.0f;
            AnimatedObject2dData.Animation animation = animatedObject2d.AnimationData.Animations[this._currentAnimationID];
            // The end test depends on direction. Going forward it is the last index; going in
            // reverse it is index 0.
            if (!this._playReversed && this._currentFrame + 1 >= animation.Frames.Count || this._playReversed && this._currentFrame == 0)
            {
                if (animatedObject2d.CycleOnLastFrame)
                {
                    // Adding the final frame's duration makes _currentTimeInAnim equal the whole
                    // animation length while the animation sits paused and finished.
                    this._currentTimeInAnim += animatedObject2d.CurrentFrame.Duration;
                    animatedObject2d.Paused = true;
                    animatedObject2d.Finished = true;
                }
                else if (finished)
                {
                    this._currentFrame = this._playReversed ? animation.Frames.Count - 1 : 0;
                    this._currentTimeInAnim = 0.0f;
                    animatedObject2d.HasJustChangedFrame = true;
                }
                else
                    animatedObject2d.Finished = true;
            }
            else
            {
                this._currentTimeInAnim += animatedObject2d.CurrentFrame.Duration;
                if (this._playReversed)
                    --this._currentFrame;
                else
                    ++this._currentFrame;
                animatedObject2d.HasJustChangedFrame = true;
            }
            // Delay is only reloaded when a frame changed. After the first end-of-animation tick
            // it stays 0, so the very next tick expires again and takes the wrap branch.
            if (!animatedObject2d.HasJustChangedFrame)
                return;
            animatedObject2d.Delay = animatedObject2d.CurrentFrame.Duration;
        }

        public Rectangle GetCurrentFrameRect(bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            return animatedObject2d.GetFrameRect(this._currentAnimationID, this._currentFrame, global);
        }

        /// <summary>
        /// The frame's Rect supplies the size and Pos supplies the offset before transformation. An
        /// invalid animation or frame gives a 20x20 box at the object's position, or at the origin
        /// when not global.
        /// </summary>
        public Rectangle GetFrameRect(int animationIndex, int frameIndex, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null && animationIndex >= 0 && animationIndex < animatedObject2d.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = animatedObject2d.AnimationData.Animations[animationIndex];
                if (frameIndex >= 0 && frameIndex < animation.Frames.Count)
                {
                    Rectangle rect = animation.Frames[frameIndex].Rect;
                    Vector2 pos = animation.Frames[frameIndex].Pos;
                    rect.X = (int)pos.X;
                    rect.Y = (int)pos.Y;
                    return animatedObject2d.TransformBox(rect, global);
                }
            }
            Rectangle rectangle = new Rectangle(0, 0, 20, 20);
            if (global)
            {
                rectangle.X = (int)animatedObject2d.Position2D.X;
                rectangle.Y = (int)animatedObject2d.Position2D.Y;
            }
            return rectangle;
        }

        /// <summary>
        /// This mirrors the frame index so the same position is kept from the other end. Example:
        /// with 5 frames, frame 1 becomes frame 3. The new frame's messages do not fire.
        /// </summary>
        public void PlayReversed()
        {
            AnimatedObject2d animatedObject2d = this;
            this._playReversed = true;
            animatedObject2d.CurrentFrameID = animatedObject2d.AnimationData.Animations[animatedObject2d.CurrentAnimationID].Frames.Count - animatedObject2d.CurrentFrameID - 1;
            animatedObject2d.Delay = animatedObject2d.CurrentFrame.Duration;
        }

        public void Render()
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.Render(0.0f);
        }

        public void Render(float priority)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.Render(priority, animatedObject2d.CurrentAnimationID, animatedObject2d.CurrentFrameID);
        }

        public void Render(float priority, Vector2 size)
        {
            AnimatedObject2d animatedObject2d = this;
            this.Render(animatedObject2d.Position2D, priority, animatedObject2d.CurrentAnimationID, animatedObject2d.CurrentFrameID, animatedObject2d.CurrentAnimationTextureID, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped, animatedObject2d.AnimColor, new Vector2?(size));
        }

        public void Render(float priority, int animation, int frame)
        {
            AnimatedObject2d animatedObject2d = this;
            animatedObject2d.Render(priority, animation, frame, animatedObject2d.CurrentAnimationTextureID, animatedObject2d.AnimColor);
        }

        public void Render(float priority, int animation, int frame, int animationTexture, Color color)
        {
            AnimatedObject2d animatedObject2d = this;
            this.Render(animatedObject2d.Position2D, priority, animation, frame, animationTexture, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped, color, new Vector2?());
        }

        public void Render(Vector2 pos, float priority)
        {
            AnimatedObject2d animatedObject2d = this;
            this.Render(pos, priority, animatedObject2d.CurrentAnimationID, animatedObject2d.CurrentFrameID, animatedObject2d.CurrentAnimationTextureID, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped, animatedObject2d.AnimColor, new Vector2?());
        }

        public void Render(Vector2 pos, float priority, Vector2 size)
        {
            AnimatedObject2d animatedObject2d = this;
            this.Render(pos, priority, animatedObject2d.CurrentAnimationID, animatedObject2d.CurrentFrameID, animatedObject2d.CurrentAnimationTextureID, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped, animatedObject2d.AnimColor, new Vector2?(size));
        }

        /// <summary>
        /// Without animation data, a purple 20x20 box is drawn with its top-left corner at pos.
        /// </summary>
        public virtual void Render(Vector2 pos, float priority, int animation, int frame, int animationTexture, bool horizontalFlip, bool verticalFlip, Color color, Vector2? size = null)
        {
            AnimatedObject2d animatedObject2d = this;
            if (!this.VisibleAndRendered)
                return;
            if (animatedObject2d.AnimationData != null)
            {
                animatedObject2d.AnimationData.Render(pos, animation, frame, animationTexture, horizontalFlip, verticalFlip, animatedObject2d.Rotation, priority, animatedObject2d.Scale, color, size, animatedObject2d.OverrideTexture);
            }
            else
            {
                Rectangle rect = new Rectangle(-10, -10, 20, 20);
                rect.X = (int)pos.X;
                rect.Y = (int)pos.Y;
                Renderer.Singleton.DrawBox(rect, Color.Purple, 0.0f);
            }
        }

        public void RenderDebug()
        {

        }

        public bool HasAnimationByName(string name)
        {
            AnimatedObject2d animatedObject2d = this;
            int result;
            return animatedObject2d.TryGetAnimationByName(name, out result);
        }

        /// <summary>
        /// An unknown name is logged and returns -1. Passed to CurrentAnimationID, that makes the
        /// id 0.
        /// </summary>
        public int GetAnimationByName(string name)
        {
            AnimatedObject2d animatedObject2d = this;
            int result;
            if (!animatedObject2d.TryGetAnimationByName(name, out result))
            {
                string str = string.Format("Animation named '{0}' does not exist.", (object)name);
                AnimatedObject2d._log.Warn(str);
            }
            return result;
        }

        public bool TryGetAnimationByName(string name, out int result)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null && animatedObject2d.AnimationData.AnimationIndexesByName.TryGetValue(name, out result))
                return true;
            result = -1;
            return false;
        }

        public Vector2 TransformPoint(Vector2 point)
        {
            AnimatedObject2d animatedObject2d = this;
            return SyrirenMath.TransformPoint(point, animatedObject2d.Position2D, animatedObject2d.Scale, animatedObject2d.Rotation, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped);
        }

        public int GetAttackBoxCount()
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
            return currentFrame == null ? 0 : currentFrame.AttackBoxes.Count;
        }

        public Rectangle GetAttackBox(int index, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (index >= 0 && index < currentFrame.AttackBoxes.Count)
                    return animatedObject2d.TransformBox(currentFrame.AttackBoxes[index].Box, global);
            }
            return Rectangle.Empty;
        }

        public Rectangle TransformBox(Rectangle rect, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            return SyrirenMath.TransformBox(rect, global ? animatedObject2d.Position2D : Vector2.Zero, animatedObject2d.Scale, animatedObject2d.Rotation, animatedObject2d.HorizontalFlipped, animatedObject2d.VerticalFlipped);
        }

        public string GetAttackBoxName(int index)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (index >= 0 && index < currentFrame.AttackBoxes.Count)
                    return currentFrame.AttackBoxes[index].Name;
            }
            return "";
        }

        public bool TryGetAttackBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData.HitBox hitBox;
            if (animatedObject2d.AnimationData != null && animatedObject2d.CurrentFrame.AttackBoxesByName.TryGetValue(name, out hitBox))
            {
                result = animatedObject2d.TransformBox(hitBox.Box, true);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// The union of every box with this name across all frames, in local coordinates. It stays
        /// empty if none match.
        /// </summary>
        public Rectangle GetAttackBoxReach(int animID, string attackBoxName)
        {
            AnimatedObject2d animatedObject2d = this;
            Rectangle rectangle = new Rectangle();
            if (animatedObject2d.AnimationData != null && animID >= 0 && animID < animatedObject2d.AnimationData.Animations.Count)
            {
                for (int index1 = 0; index1 < animatedObject2d.AnimationData.Animations[animID].Frames.Count; ++index1)
                {
                    foreach (AnimatedObject2dData.HitBox hitBox in animatedObject2d.AnimationData.Animations[animID].Frames[index1].AttackBoxes)
                    {
                        if (hitBox.Name == attackBoxName)
                            rectangle = rectangle.IsEmpty ? hitBox.Box : Rectangle.Union(rectangle, hitBox.Box);
                    }
                }
            }
            return rectangle;
        }

        public int IndexOfMessage(int animID, string message, int startFrameID = 0)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null && animID >= 0 && animID < animatedObject2d.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = animatedObject2d.AnimationData.Animations[animID];
                for (int index1 = startFrameID; index1 < animation.Frames.Count; ++index1)
                {
                    foreach (AnimationMessage message1 in animation.Frames[index1].Messages)
                    {
                        if (message1 is AnimationStringMessage message2 && message2.Data == message)
                            return index1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The start is clamped to the last frame, and the search runs backwards to frame 0.
        /// </summary>
        public int LastIndexOfMessage(int animID, string message, int startFrameID = int.MaxValue)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null && animID >= 0 && animID < animatedObject2d.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = animatedObject2d.AnimationData.Animations[animID];
                if (startFrameID > animation.Frames.Count - 1)
                    startFrameID = animation.Frames.Count - 1;
                for (int index1 = startFrameID; index1 >= 0; --index1)
                {
                    foreach (AnimationMessage message1 in animation.Frames[index1].Messages)
                    {
                        if (message1 is AnimationStringMessage message2 && message2.Data == message)
                            return index1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The time from the start of the animation to the beginning of the frame holding the
        /// message, not counted from startFrameID. Returns -1 when the message is not found.
        /// </summary>
        public float GetTimeUntilMessage(int animID, string message, int startFrameID = 0)
        {
            AnimatedObject2d animatedObject2d = this;
            int frameAtTime = animatedObject2d.IndexOfMessage(animID, message, startFrameID);
            return frameAtTime < 0 ? -1f : animatedObject2d.GetAnimationDuration(animID, frameAtTime);
        }

        public int GetVulnerabilityBoxCount()
        {
            AnimatedObject2d animatedObject2d = this;
            return animatedObject2d.AnimationData != null ? animatedObject2d.CurrentFrame.VulnerabilityBoxes.Count : 0;
        }

        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (index >= 0 && index < currentFrame.VulnerabilityBoxes.Count)
                    return animatedObject2d.TransformBox(currentFrame.VulnerabilityBoxes[index].Box, global);
            }
            return Rectangle.Empty;
        }

        public string GetVulnerabilityBoxName(int index)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (index >= 0 && index < currentFrame.VulnerabilityBoxes.Count)
                    return currentFrame.VulnerabilityBoxes[index].Name;
            }
            return "";
        }

        public bool TryGetVulnerabilityBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData.HitBox hitBox;
            if (animatedObject2d.AnimationData != null && animatedObject2d.CurrentFrame.VulnerabilityBoxesByName.TryGetValue(name, out hitBox))
            {
                result = animatedObject2d.TransformBox(hitBox.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        public int GetAnchorPointCount()
        {
            AnimatedObject2d animatedObject2d = this;
            return animatedObject2d.AnimationData != null ? animatedObject2d.CurrentFrame.AnchorPoints.Count : 0;
        }

        /// <summary>
        /// If the index is out of range, the fallback is the object's position, or zero when not
        /// global.
        /// </summary>
        public Vector2 GetAnchorPoint(int index, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (index >= 0 && index < currentFrame.AnchorPoints.Count)
                    return !global ? animatedObject2d.CurrentFrame.AnchorPoints[index].Point : animatedObject2d.TransformPoint(animatedObject2d.CurrentFrame.AnchorPoints[index].Point);
            }
            return !global ? Vector2.Zero : animatedObject2d.Position2D;
        }

        public string GetAnchorName(int index)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
                if (currentFrame != null && index >= 0 && index < currentFrame.AnchorPoints.Count)
                    return currentFrame.AnchorPoints[index].Name;
            }
            return "";
        }

        public bool TryGetAnchorPointByName(string name, out Vector2 result, bool global = true)
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData.Frame currentFrame = animatedObject2d.CurrentFrame;
            AnimatedObject2dData.AnchorPoint anchorPoint;
            if (currentFrame != null && currentFrame.AnchorPointsByName.TryGetValue(name, out anchorPoint))
            {
                result = !global ? anchorPoint.Point : animatedObject2d.TransformPoint(anchorPoint.Point);
                return true;
            }
            result = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Returns the local point of the first frame that has the anchor. It returns zero when
        /// nothing is found, which cannot be told apart from an anchor at the origin.
        /// </summary>
        public Vector2 FindAnimationFirstAnchor(int animID, string anchorName)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData == null || animID < 0 || animID >= animatedObject2d.AnimationCount)
                return Vector2.Zero;
            if (animatedObject2d.AnimationData != null)
            {
                for (int index = 0; index < animatedObject2d.AnimationData.Animations[animID].Frames.Count; ++index)
                {
                    AnimatedObject2dData.AnchorPoint anchorPoint;
                    if (animatedObject2d.AnimationData.Animations[animID].Frames[index].AnchorPointsByName.TryGetValue(anchorName, out anchorPoint))
                        return anchorPoint.Point;
                }
            }
            return Vector2.Zero;
        }

        public float GetAnimationDuration(int animID)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData == null || animID < 0 || animID >= animatedObject2d.AnimationCount)
                return 0.0f;
            float num = 0.0f;
            for (int index = 0; index < animatedObject2d.AnimationData.Animations[animID].Frames.Count; ++index)
                num += animatedObject2d.AnimationData.Animations[animID].Frames[index].Duration;
            return num;
        }

        /// <summary>
        /// Sums the durations of the frames before lastFrame. A lastFrame past the end gives the
        /// full duration, and 0 or less gives 0.
        /// </summary>
        public float GetAnimationDuration(int animID, int lastFrame)
        {
            AnimatedObject2d animatedObject2d = this;
            if (animatedObject2d.AnimationData == null || animID < 0 || animID >= animatedObject2d.AnimationCount)
                return 0.0f;
            float num = 0.0f;
            int count = lastFrame < animatedObject2d.AnimationData.Animations[animID].Frames.Count ? lastFrame : animatedObject2d.AnimationData.Animations[animID].Frames.Count;
            for (int index = 0; index < count; ++index)
                num += animatedObject2d.AnimationData.Animations[animID].Frames[index].Duration;
            return num;
        }

        public void StartShaderEffect()
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData animationData = animatedObject2d.AnimationData;
            if (animationData == null)
                return;
            animationData.StartShaderEffect(animatedObject2d.CurrentAnimationTextureID);
        }

        public void StopShaderEffect()
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2dData animationData = animatedObject2d.AnimationData;
            if (animationData == null)
                return;
            animationData.StopShaderEffect();
        }

        public void LogDump(string prefix)
        {
            AnimatedObject2d animatedObject2d = this;
            AnimatedObject2d._log.Info(string.Format("[{0}] Ready={1} Visible={2} Anim={3}({4}) Frame={5}/{6} PlaySpeed={7} Paused={8} Finished={9} Delay={10} HFlipped={11} VFlipped={12} Scale={13}", (object)prefix, (object)animatedObject2d.Ready, (object)this.Visible, (object)animatedObject2d.CurrentAnimationName, (object)animatedObject2d.CurrentAnimationID, (object)animatedObject2d.CurrentFrameID, (object)animatedObject2d.CurrentAnimationFrameCount, (object)animatedObject2d.PlaySpeed, (object)animatedObject2d.Paused, (object)animatedObject2d.Finished, (object)animatedObject2d.Delay, (object)animatedObject2d.HorizontalFlipped, (object)animatedObject2d.VerticalFlipped, (object)animatedObject2d.Scale));
        }

        /// <summary>
        /// A shallow copy. The clone shares AnimationData and the event's subscriber list at the
        /// time it is copied.
        /// </summary>
        public AnimatedObject2d Clone()
        {
            return (AnimatedObject2d)this.MemberwiseClone();
        }
        #endregion M E T H O D S

        #region E N U M S
        public enum BlinkTypes
        {
            None,
            TextureSwap,
            ColorSwap,
            Visibility,
        }
        #endregion E N U M S
    }
}
