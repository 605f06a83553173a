/*
 * Plays frame-based 2D animations from an AnimatedObject2dData set. It tracks the current
 * animation, frame, direction and time left on the frame, and advances them in Tick. It also
 * exposes the current frame's hit boxes, anchors and rectangles, transformed by position, scale,
 * rotation and flips. Entering a frame fires that frame's messages as events or sounds through the
 * private HasJustChangedFrame setter, so the frame index must be updated before that flag is set.
 * Data arrives through AnimationSetPath or SetAnimationData, and Init should follow once it is
 * present; WritePacket and ReadPacket mirror each other to sync state over a binary stream, and
 * every Render overload ends in one virtual Render.
 */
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
        /// <summary>
        /// Tick treats any remaining Delay below this as expired, so float rounding after repeated
        /// subtraction does not hold a frame for an extra tick.
        /// </summary>
        private static readonly float DelayEpsilon = 0.00001f;

        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Index into the current animation's frames; Tick, Replay and CurrentAnimationID write it
        /// directly, bypassing the clamping CurrentFrameID setter.
        /// </summary>
        private int _currentFrame;
        /// <summary>
        /// Index into AnimationData.Animations; Reset and SetAnimationData store -1 here briefly so
        /// that assigning the wanted id through CurrentAnimationID counts as a change and restarts
        /// the animation.
        /// </summary>
        private int _currentAnimationID;
        /// <summary>
        /// Texture or palette row used for rendering; TextureSwap blinking overwrites it on each
        /// toggle.
        /// </summary>
        private int _currentAnimationTexture;
        /// <summary>
        /// Sum of the durations of frames already left behind, excluding the current frame;
        /// CurrentTimeInAnimation adds the spent part of the current frame on top.
        /// </summary>
        private float _currentTimeInAnim;
        /// <summary>
        /// Time since the last blink toggle; reset on each toggle and whenever BlinkType is
        /// assigned.
        /// </summary>
        private float _blinkTimer;
        /// <summary>
        /// Texture id captured when TextureSwap is chosen; shown again on the non-blinking phase
        /// and restored when leaving that type.
        /// </summary>
        private int _blinkOriginalTexture;
        /// <summary>
        /// Color captured when ColorSwap is chosen; shown again on the non-blinking phase and
        /// restored when leaving that type.
        /// </summary>
        private Color _blinkOriginalColor = Color.White;
        private AnimatedObject2d.BlinkTypes _blinkType;
        /// <summary>
        /// When true, Tick steps backward and the animation ends at frame 0 instead of the last
        /// frame.
        /// </summary>
        private bool _playReversed;
        private bool _hasJustChangedFramed;
        /// <summary>
        /// The setter only loads data for a non-empty path.
        /// </summary>
        private string _animationSetPath = "";
        #endregion Variables

        #region P R O P E R T I E S
        /// <summary>
        /// Reset and ReadPacket clear this around their animation change so the restart does not
        /// fire the new first frame's messages, then restore the caller's value.
        /// </summary>
        public bool EnableAnimationMessages { get; set; } = true;

        /// <summary>
        /// BlinkTime stays 0 here until Init or Reset sets 0.1; with 0, any positive tick toggles
        /// blinking once a blink type is active.
        /// </summary>
        public AnimatedObject2d()
        {
            this.PlaySpeed = 1f;
            this.Visible = true;
            this.Position2D = Vector2.Zero;
            this.HasJustChangedFrame = false;
            this.HorizontalFlipped = false;
            this.VerticalFlipped = false;
            this.Delay = 0f;
            this.Finished = false;
            this.IsBlinking = false;
            this.AnimColor = Color.White;
            this.IsVisibleOnScreen = true;
            this.IsAudibleOnScreen = true;
            this.AnimationData = null;
            this.AlignScreen = false;
            this.OverrideTexture = null;
            this.Scale = 1f;
        }

        public bool AlignScreen { get; set; }

        /// <summary>
        /// Multiplies deltaTime in Tick; 2 halves each frame's real duration and 0 holds the
        /// current frame indefinitely.
        /// </summary>
        public float PlaySpeed { get; set; }

        public Texture2D OverrideTexture { get; set; }

        public AnimatedObject2dData AnimationData { get; set; }

        /// <summary>
        /// Raised once per string message of a frame when that frame becomes current and
        /// EnableAnimationMessages is set; the sender is this object.
        /// </summary>
        public event EventHandler<AnimMessageEventArgs> AnimMessageTriggered;
        public bool AudioMessageEnabled { get; set; }
        public Color AnimColor { get; set; }
        public bool IsVisibleOnScreen { get; set; }
        /// <summary>
        /// Checked together with Visible and AudioMessageEnabled before any audio message plays.
        /// </summary>
        public bool IsAudibleOnScreen { get; set; }
        /// <summary>
        /// Flips every BlinkTime in Tick; during Visibility blinking the object is drawn only while
        /// this is true.
        /// </summary>
        public bool IsBlinking { get; private set; }
        public bool Ready
        {
            get
            {
                // Most frame, box and render lookups depend on this being true.
                return this.AnimationData != null;
            }
        }

        /// <summary>
        /// Interval, in Tick's deltaTime units, between blink toggles; a toggle happens only once
        /// the timer strictly exceeds it.
        /// </summary>
        public float BlinkTime { get; set; }

        public int BlinkTexture { get; set; }

        public Color BlinkColor { get; set; }

        public AnimatedObject2d.BlinkTypes BlinkType
        {
            get
            {
                return this._blinkType;
            }

            set
            {
                // Leaving a swap mode restores what was captured when it began, so the object does
                // not stay on the blink texture or color; leaving Visibility needs nothing because
                // VisibleAndRendered reads only the current type.
                if (this._blinkType == AnimatedObject2d.BlinkTypes.TextureSwap && value != AnimatedObject2d.BlinkTypes.TextureSwap)
                    this._currentAnimationTexture = this._blinkOriginalTexture;
                else if (this._blinkType == AnimatedObject2d.BlinkTypes.ColorSwap && value != AnimatedObject2d.BlinkTypes.ColorSwap)
                    this.AnimColor = this._blinkOriginalColor;
                this._blinkType = value;
                // Entering a swap mode captures the current texture or color as the value to
                // return to.
                if (this._blinkType == AnimatedObject2d.BlinkTypes.TextureSwap)
                    this._blinkOriginalTexture = this._currentAnimationTexture;
                else if (this._blinkType == AnimatedObject2d.BlinkTypes.ColorSwap)
                    this._blinkOriginalColor = this.AnimColor;
                // Any assignment, even of the same type, restarts the cycle in its non-blinking
                // phase.
                this.IsBlinking = false;
                this._blinkTimer = 0.0f;
            }
        }

        public Texture2D Texture
        {
            get
            {
                // Always the set's first texture regardless of CurrentAnimationTextureID; requires
                // AnimationData to be loaded.
                return this.AnimationData.Textures[0];
            }
        }

        public float CurrentTimeInAnimation
        {
            get
            {
                // Elapsed time from the animation's start: passed frames plus the spent part of
                // the current one. Example: durations 0.1 and 0.2, on frame 1 with Delay 0.05,
                // give 0.1 + 0.2 - 0.05 = 0.25. Needs a current frame.
                return this._currentTimeInAnim + this.CurrentFrame.Duration - this.Delay;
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
                this._animationSetPath = value;
                // An empty path is stored but keeps the current AnimationData; a non-empty one
                // loads and applies the set at once, which restarts playback.
                if (string.IsNullOrEmpty(value))
                    return;
                this.SetAnimationData(this.LoadAnimationData());
            }
        }

        public AnimatedObject2dData LoadAnimationData()
        {
            // Loads from the stored path without applying the result; AnimationSetPath's setter
            // passes it on to SetAnimationData.
            return AnimatedObject2dData.Load(this._animationSetPath);
        }

        /// <summary>
        /// While true, Tick skips frame advancement but still runs blinking.
        /// </summary>
        public bool Paused { get; set; }

        /// <summary>
        /// Set on the tick an animation reaches its end; with CycleOnLastFrame it stays set while
        /// paused there.
        /// </summary>
        public bool Finished { get; private set; }

        /// <summary>
        /// Time left on the current frame, in Tick's deltaTime units; Tick counts it down and moves
        /// on once it drops below DelayEpsilon.
        /// </summary>
        public float Delay { get; set; }

        public int CurrentAnimationID
        {
            get
            {
                return this._currentAnimationID;
            }

            set
            {
                // A negative id, such as -1 from an unknown name, selects animation 0 without
                // resetting frame state, and warns outside editor mode.
                if (value < 0)
                {
                    this._currentAnimationID = 0;
                    if (ContextManager.Singleton.EditorMode)
                        return;
                    AnimatedObject2d._log.Warn("Animation id '{0}' is not valid for animation project '{1}'.", value, PathManager.GetFolderSafe(this.AnimationSetPath));
                }
                else
                {
                    // Without data the request is dropped, id included.
                    if (this.AnimationData == null)
                        return;
                    // Re-requesting the current id still unpauses and shows the object, but only a
                    // different id restarts playback.
                    this.Paused = false;
                    this.Visible = true;
                    // Captures the previous name for the debug log before the id changes; the id
                    // check avoids indexing with the -1 that Reset and SetAnimationData store.
                    string s = GameInfoBase.DebugAnims && this.CurrentAnimationID >= 0 ? this.CurrentAnimationName : "";
                    if (this._currentAnimationID != value)
                    {
                        // An id past the end falls back to animation 0 and still restarts it; for
                        // example, requesting 7 from a 3-animation set plays animation 0 from
                        // frame 0.
                        if (this.AnimationData.Animations.Count <= value)
                        {
                            this._currentAnimationID = 0;
                            if (!ContextManager.Singleton.EditorMode)
                                AnimatedObject2d._log.Warn("Animation id '{0}' is not valid for animation project '{1}' which contains {2} animations.", value, PathManager.GetFolderSafe(this.AnimationSetPath), this.AnimationData.Animations.Count);
                        }
                        else
                            this._currentAnimationID = value;
                        this._playReversed = false;
                        this._currentFrame = 0;
                        this._currentTimeInAnim = 0.0f;
                        this.Finished = false;
                        // Per-animation flags are copied here, so changing the properties
                        // afterwards affects only the current run until the next animation change.
                        this.CycleOnLastFrame = this.AnimationData.Animations[this._currentAnimationID].CycleOnLastFrame;
                        this.FreezeOnAllowedFrames = this.AnimationData.Animations[this._currentAnimationID].FreezeOnAllowedFrames;
                        // The first frame's full duration becomes the wait before Tick advances.
                        this.Delay = this.CurrentFrame.Duration;
                        // Fires the first frame's messages now, unless EnableAnimationMessages is
                        // off.
                        this.HasJustChangedFrame = true;
                        if (!GameInfoBase.DebugAnims)
                            return;
                        // The name is taken from the stored id, which is always in range after the
                        // fallback above.
                        AnimatedObject2d._log.Debug("[ANIM] Anim change - was {0}, requested {1} ({2}), current {3}", s, this.AnimationData.Animations[this._currentAnimationID].Name, value, this.CurrentAnimationName);
                    }
                }
            }
        }

        public AnimatedObject2dData.Animation CurrentAnimation
        {
            get
            {
                // Null without data; otherwise indexes by the current id, which the setter keeps
                // in range.
                return this.AnimationData == null ? null : this.AnimationData.Animations[this.CurrentAnimationID];
            }
        }

        public string CurrentAnimationName
        {
            get
            {
                return this.AnimationData == null ? "" : this.CurrentAnimation.Name;
            }

            set
            {
                // An unknown name yields -1, which the id setter turns into animation 0;
                // GetAnimationByName warns, and the id setter warns again outside editor mode.
                this.CurrentAnimationID = this.GetAnimationByName(value);
            }
        }

        public int AnimationCount
        {
            get
            {
                return this.AnimationData != null ? this.AnimationData.Animations.Count : 0;
            }
        }

        public int CurrentAnimationTextureID
        {
            get
            {
                return this._currentAnimationTexture;
            }

            set
            {
                if (this.AnimationData == null)
                    return;
                // With a palette texture the id selects a palette row, up to Height - 1; otherwise
                // it indexes Textures. An id outside the range becomes 0 rather than being
                // clamped, so 9 with 4 textures gives 0.
                if (this.AnimationData.PaletteTexture != null)
                    this._currentAnimationTexture = 0 <= value && value < this.AnimationData.PaletteTexture.Height ? value : 0;
                else
                    this._currentAnimationTexture = 0 <= value && value < this.AnimationData.Textures.Count ? value : 0;
            }
        }

        public int AnimationTextureIDMax
        {
            get
            {
                if (this.AnimationData == null)
                    return 0;
                return this.AnimationData.PaletteTexture != null ? this.AnimationData.PaletteTexture.Height - 1 : this.AnimationData.Textures.Count - 1;
            }
        }

        public int AnimationTextureIDMin
        {
            get
            {
                if (this.AnimationData == null)
                    return 0;
                // With a palette the lowest id is 1 rather than 0; SetAnimationData starts there.
                return this.AnimationData.PaletteTexture == null ? 0 : 1;
            }
        }

        public float CurrentAnimationDuration
        {
            get
            {
                return this.GetAnimationDuration(this.CurrentAnimationID);
            }
        }

        public int CurrentFrameID
        {
            get
            {
                return this._currentFrame;
            }

            set
            {
                // Clamps into the current animation and rebuilds the passed time from the
                // preceding frames; durations 0.1, 0.2, 0.3 with value 2 give 0.3. Delay is left
                // unchanged and no messages fire.
                this._currentFrame = SyrirenMath.Clamp(value, 0, this.CurrentAnimationFrameCount - 1);
                this._currentTimeInAnim = 0.0f;
                for (int index = 0; index < this._currentFrame; ++index)
                    this._currentTimeInAnim += this.AnimationData.Animations[this._currentAnimationID].Frames[index].Duration;
            }
        }

        public int CurrentAnimationFrameCount
        {
            get
            {
                return this.AnimationData != null ? this.CurrentAnimation.Frames.Count : 0;
            }
        }

        public AnimatedObject2dData.Frame CurrentFrame
        {
            get
            {
                // Null without data or with an out-of-range index, so callers can test it instead
                // of checking AnimationData.
                return this.CurrentAnimation == null || this.CurrentFrameID < 0 || this.CurrentFrameID >= this.CurrentAnimation.Frames.Count ? (AnimatedObject2dData.Frame)null : this.CurrentAnimation.Frames[this.CurrentFrameID];
            }
        }

        /// <summary>
        /// Copied from the animation on each change; when set, reaching the end pauses on the end
        /// frame with Finished set instead of looping.
        /// </summary>
        public bool CycleOnLastFrame { get; set; }

        public bool FreezeOnAllowedFrames { get; set; }

        public bool HorizontalFlipped { get; set; }

        public bool VerticalFlipped { get; set; }

        public bool HasJustChangedFrame
        {
            get
            {
                return this._hasJustChangedFramed;
            }

            private set
            {
                // Assigning true fires the current frame's messages immediately, so every caller
                // moves the frame index first and then sets this flag; assigning false only clears
                // it.
                this._hasJustChangedFramed = value;
                if (!value || this.CurrentFrame == null)
                    return;
                this.ProcessAnimationMessages(this.CurrentFrame);
            }
        }

        public virtual bool Visible { get; set; }

        public virtual bool VisibleAndRendered
        {
            get
            {
                // With Visibility blinking the object is drawn only during the blinking phase, so
                // it alternates between drawn and hidden every BlinkTime.
                return this.Visible && (this.BlinkType != AnimatedObject2d.BlinkTypes.Visibility || this.IsBlinking);
            }
        }

        /// <summary>
        /// Changed only through SetPosition; the Vector3 overload reduces to 2D through
        /// SyrirenMath.To2D.
        /// </summary>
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
            this.Visible = true;
            // Going through the BlinkType setter also restores any swapped texture or color before
            // blinking is reset.
            this.BlinkType = AnimatedObject2d.BlinkTypes.None;
            this.BlinkTexture = 0;
            this.BlinkColor = Color.White;
            this.BlinkTime = 0.1f;
            this._playReversed = false;
            this.AudioMessageEnabled = true;
            // AnimationData must be set before Init; otherwise only a warning is logged.
            if (this.AnimationData != null)
            {
                this.AnimationData.Init();
            }
            else
            {
                AnimatedObject2d._log.Warn("Could not init animation data for anim set '{0}' since it's not loaded yet.", this.AnimationSetPath);
            }

        }

        public void Uninit()
        {
            // Drops every subscriber, so no further string messages reach them.
            this.ClearAnimMessageHandler();
        }

        public void Reset()
        {
            // Forces a restart of the current animation with messages suppressed: storing -1 makes
            // the requested id differ, so the setter resets frame, time and Delay. The clamp only
            // guards against a negative stored id.
            bool animationMessages = this.EnableAnimationMessages;
            this.EnableAnimationMessages = false;
            int animationId = SyrirenMath.Clamp(this._currentAnimationID, 0, int.MaxValue);
            this._currentAnimationID = -1;
            this.CurrentAnimationID = animationId;
            this.EnableAnimationMessages = animationMessages;
            this.AnimColor = Color.White;
            // Set after AnimColor, so leaving ColorSwap here restores the color captured when
            // blinking began, replacing the white just assigned.
            this.BlinkType = AnimatedObject2d.BlinkTypes.None;
            this.BlinkTexture = 0;
            this.BlinkColor = Color.White;
            this.BlinkTime = 0.1f;
            this.Scale = 1f;
            this.HorizontalFlipped = false;
            this.VerticalFlipped = false;
            this.Rotation = 0.0f;
            this.PlaySpeed = 1f;
        }

        public void SetAnimationData(AnimatedObject2dData data)
        {
            this.AnimationData = data;
            // These resets also cover a null set, where no restart follows.
            this._currentFrame = 0;
            this._currentTimeInAnim = 0.0f;
            if (this.AnimationData != null)
            {
                // Keeps the previous animation id when the new set has it, otherwise clamps to the
                // last one; id 5 in a 3-animation set becomes 2. The -1 store forces the setter to
                // restart it, firing the first frame's messages if enabled.
                int animationId = SyrirenMath.Clamp(this._currentAnimationID, 0, this.AnimationData.Animations.Count - 1);
                this._currentAnimationID = -1;
                this.CurrentAnimationID = animationId;
            }
            // Picks the lowest valid texture id, 1 with a palette; with null data the setter
            // ignores it.
            this.CurrentAnimationTextureID = this.AnimationTextureIDMin;
            this.Delay = 0.0f;
            this.Finished = false;
        }

        private void ProcessAnimationMessages(AnimatedObject2dData.Frame frame)
        {
            if (!this.EnableAnimationMessages || frame == null)
                return;
            // Messages are handled in their stored order.
            for (int index = 0; index < frame.Messages.Count; ++index)
            {
                AnimationMessage message = frame.Messages[index];
                // String messages go to AnimMessageTriggered subscribers; audio messages play only
                // when audio is enabled, the object is visible and audible on screen, and no load
                // is in progress.
                if (message is AnimationStringMessage)
                {
                    if (this.AnimMessageTriggered != null)
                    {
                        AnimMessageEventArgs e = new AnimMessageEventArgs(((AnimationStringMessage)message).Data);
                        this.AnimMessageTriggered(this, e);
                    }
                }
                else if (message is AnimationAudioMessage && this.AudioMessageEnabled && (this.Visible && this.IsAudibleOnScreen) && !ContextManager.Singleton.Loading)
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
            this.Position2D = pos;
        }

        public void SetPosition(Vector3 pos)
        {
            this.Position2D = SyrirenMath.To2D(pos);
        }

        public void WritePacket(BinaryWriter packetWriter)
        {
            // Layout: a bool saying whether state follows, then rotation, both flips, animation
            // and frame ids as Int16, the reverse flag, and the blink type as a byte, with blink
            // details only when the type is not None. ReadPacket reads the same order, so both
            // must change together.
            packetWriter.Write(this.Visible && this.AnimationData != null);
            if (!this.Visible || this.AnimationData == null)
                return;
            packetWriter.Write(this.Rotation);
            packetWriter.Write(this.HorizontalFlipped);
            packetWriter.Write(this.VerticalFlipped);
            // Ids above 32767 do not fit the Int16 and are truncated by the cast.
            packetWriter.Write((short)this.CurrentAnimationID);
            packetWriter.Write((short)this.CurrentFrameID);
            packetWriter.Write(this._playReversed);
            packetWriter.Write((byte)this._blinkType);
            if (this._blinkType == AnimatedObject2d.BlinkTypes.None)
                return;
            // The blink originals are sent with the phase and timer so the reader can rebuild the
            // cycle; the texture id is truncated to a byte.
            packetWriter.Write(this._blinkOriginalColor.PackedValue);
            packetWriter.Write((byte)this._blinkOriginalTexture);
            packetWriter.Write(this.IsBlinking);
            packetWriter.Write(this._blinkTimer);
        }

        public void ReadPacket(BinaryReader packetReader, bool ignore = false)
        {
            bool visible = packetReader.ReadBoolean();
            // With ignore set, every field is still read so the stream stays aligned for what
            // follows, but nothing is applied.
            if (!ignore)
                this.Visible = visible;
            if (!visible)
                return;
            float rotation = packetReader.ReadSingle();
            bool horizontalFlipped = packetReader.ReadBoolean();
            bool verticalFlipped = packetReader.ReadBoolean();
            short animationId = packetReader.ReadInt16();
            short frameId = packetReader.ReadInt16();
            bool playReversed = packetReader.ReadBoolean();
            uint blinkOriginalColor = 0;
            byte blinkOriginalTexture = 0;
            bool isBlinking = false;
            float blinkTimer = 0.0f;
            AnimatedObject2d.BlinkTypes blinkTypes = (AnimatedObject2d.BlinkTypes)packetReader.ReadByte();
            if (blinkTypes != AnimatedObject2d.BlinkTypes.None)
            {
                blinkOriginalColor = packetReader.ReadUInt32();
                blinkOriginalTexture = packetReader.ReadByte();
                isBlinking = packetReader.ReadBoolean();
                blinkTimer = packetReader.ReadSingle();
            }
            if (ignore)
                return;
            // Previous frame and animation are kept to decide afterwards whether a frame change
            // occurred.
            int currentFrameId = this.CurrentFrameID;
            int currentAnimationId = this.CurrentAnimationID;
            this.Rotation = rotation;
            this.HorizontalFlipped = horizontalFlipped;
            this.VerticalFlipped = verticalFlipped;
            bool animationMessages = this.EnableAnimationMessages;
            // Messages are suppressed while switching animations so the new animation's first
            // frame does not fire; the final HasJustChangedFrame assignment fires the received
            // frame instead. An unchanged id does not restart playback.
            this.EnableAnimationMessages = false;
            this.CurrentAnimationID = animationId;
            this.EnableAnimationMessages = animationMessages;
            // Applied after the animation so it is clamped into the received animation's frame
            // count.
            this.CurrentFrameID = frameId;
            this._playReversed = playReversed;
            // Written to the field directly, bypassing the BlinkType setter, so the received
            // originals are not overwritten by current values.
            this._blinkType = blinkTypes;
            if (this._blinkType != AnimatedObject2d.BlinkTypes.None)
            {
                this._blinkOriginalColor.PackedValue = blinkOriginalColor;
                this._blinkOriginalTexture = blinkOriginalTexture;
                this.IsBlinking = isBlinking;
                this._blinkTimer = blinkTimer;
            }
            // True when the frame moved forward or the animation changed, which fires that frame's
            // messages once; a backward step within the same animation fires nothing.
            this.HasJustChangedFrame = currentFrameId < this.CurrentFrameID || currentAnimationId != this.CurrentAnimationID;
        }

        public float GetCurrentAnimTimeRatio()
        {
            float animationDuration = this.GetAnimationDuration(this.CurrentAnimationID);
            // Spent part of the current frame plus all earlier frames, over the total. Durations
            // 0.1, 0.2, 0.3 on frame 1 with Delay 0.05 give (0.15 + 0.1) / 0.6 ≈ 0.417. A zero
            // total gives a non-finite float rather than an exception.
            float elapsed = this.CurrentFrame.Duration - this.Delay;
            for (int index = 0; index < this.CurrentFrameID; ++index)
            {
                elapsed += this.AnimationData.Animations[this.CurrentAnimationID].Frames[index].Duration;
            }
            return elapsed / animationDuration;
        }

        public int GetFrameIDAtTime(float time)
        {
            AnimatedObject2dData.Animation currentAnimation = this.CurrentAnimation;
            for (int index = 0; index < currentAnimation.Frames.Count; ++index)
            {
                // Returns the first frame whose end lies past time. Durations 0.1, 0.2, 0.3 with
                // time 0.25 leave 0.15, then -0.05, giving frame 1; a time at or past the total
                // gives the last frame, and a negative one gives frame 0.
                time -= currentAnimation.Frames[index].Duration;
                if ((double)time < 0.0)
                    return index;
            }
            return currentAnimation.Frames.Count - 1;
        }

        public void Play(string anim)
        {
            // Goes through name lookup, so an unknown name plays animation 0 after warnings, and
            // naming the current animation does not restart it.
            this.CurrentAnimationName = anim;
        }

        public void Replay(bool resetReversed = false)
        {
            if (this.CurrentFrame == null)
                return;
            if (resetReversed)
                this._playReversed = false;
            // Starts from the last frame when playing reversed and from frame 0 otherwise;
            // resetReversed first forces forward play.
            this._currentFrame = this._playReversed ? this.CurrentAnimationFrameCount - 1 : 0;
            // Set after the index so the start frame's messages fire.
            this.HasJustChangedFrame = true;
            this._currentTimeInAnim = 0.0f;
            this.Visible = true;
            this.Paused = false;
            this.Finished = false;
            this.Delay = this.CurrentFrame.Duration;
        }

        public void Stop()
        {
            // Hides and pauses without resetting frame or time, so Resume continues from the same
            // point.
            this.Visible = false;
            this.Paused = true;
        }

        public void Resume()
        {
            this.Visible = true;
            this.Paused = false;
        }

        public virtual void Tick(float deltaTime)
        {
            // Blinking runs before the pause check, so it continues while paused and without data.
            if (this.BlinkType != AnimatedObject2d.BlinkTypes.None)
            {
                this._blinkTimer += deltaTime;
                // Surplus time past BlinkTime is dropped rather than carried into the next
                // interval.
                if ((double)this._blinkTimer > (double)this.BlinkTime)
                {
                    this.IsBlinking = !this.IsBlinking;
                    this._blinkTimer = 0.0f;
                    // Visibility needs no swap here because VisibleAndRendered reads IsBlinking
                    // directly.
                    switch (this.BlinkType)
                    {
                        case AnimatedObject2d.BlinkTypes.TextureSwap:
                            this._currentAnimationTexture = this.IsBlinking ? this.BlinkTexture : this._blinkOriginalTexture;
                            break;
                        case AnimatedObject2d.BlinkTypes.ColorSwap:
                            this.AnimColor = this.IsBlinking ? this.BlinkColor : this._blinkOriginalColor;
                            break;
                    }
                }
            }
            // Cleared every tick, so the flag is true only on the tick a frame was entered.
            this.HasJustChangedFrame = false;
            if (this.Paused || this.AnimationData == null)
                return;
            // The previous Finished value decides looping below: a non-cycling animation first
            // reports Finished for one tick on its end frame and wraps to its start on the
            // following tick.
            bool finished = this.Finished;
            this.Finished = false;
            // Scaled by PlaySpeed. Once Delay falls below DelayEpsilon, at most one frame is
            // advanced per tick and leftover time is discarded, so a long tick does not skip
            // frames.
            this.Delay -= (float)((double)deltaTime * (double)this.PlaySpeed);
            if ((double)this.Delay >= (double)AnimatedObject2d.DelayEpsilon)
                return;
            this.Delay = 0.0f;
            AnimatedObject2dData.Animation animation = this.AnimationData.Animations[this._currentAnimationID];
            // End reached: the last frame going forward, or frame 0 going backward.
            if (!this._playReversed && this._currentFrame + 1 >= animation.Frames.Count || this._playReversed && this._currentFrame == 0)
            {
                // Pauses on the end frame with Finished set; Finished stays true while paused
                // because the early return above skips its reset.
                if (this.CycleOnLastFrame)
                {
                    this._currentTimeInAnim += this.CurrentFrame.Duration;
                    this.Paused = true;
                    this.Finished = true;
                }
                else if (finished)
                {
                    // Trace with two frames of 0.1 and ticks of 0.1: tick 1 moves to frame 1, tick
                    // 2 sets Finished, tick 3 wraps to frame 0 with time 0.
                    this._currentFrame = this._playReversed ? animation.Frames.Count - 1 : 0;
                    this._currentTimeInAnim = 0.0f;
                    this.HasJustChangedFrame = true;
                }
                else
                    this.Finished = true;
            }
            else
            {
                // Adds the frame being left before moving, keeping the sum of passed frames in
                // step with the index.
                this._currentTimeInAnim += this.CurrentFrame.Duration;
                if (this._playReversed)
                    --this._currentFrame;
                else
                    ++this._currentFrame;
                this.HasJustChangedFrame = true;
            }
            if (!this.HasJustChangedFrame)
                return;
            // Only a new frame receives a fresh Delay; on the tick that sets Finished, Delay stays
            // 0, so the next tick acts at once.
            this.Delay = this.CurrentFrame.Duration;
        }

        public Rectangle GetCurrentFrameRect(bool global = true)
        {
            return this.GetFrameRect(this._currentAnimationID, this._currentFrame, global);
        }

        public Rectangle GetFrameRect(int animationIndex, int frameIndex, bool global = true)
        {
            if (this.AnimationData != null && animationIndex >= 0 && animationIndex < this.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = this.AnimationData.Animations[animationIndex];
                if (frameIndex >= 0 && frameIndex < animation.Frames.Count)
                {
                    // The frame's Rect supplies the size and its Pos the offset; TransformBox then
                    // applies scale, rotation, flips and, when global, Position2D.
                    Rectangle rect = animation.Frames[frameIndex].Rect;
                    Vector2 pos = animation.Frames[frameIndex].Pos;
                    rect.X = (int)pos.X;
                    rect.Y = (int)pos.Y;
                    return this.TransformBox(rect, global);
                }
            }
            // Invalid indices or no data yield an untransformed 20 by 20 box at Position2D when
            // global, otherwise at the origin.
            Rectangle rectangle = new Rectangle(0, 0, 20, 20);
            if (global)
            {
                rectangle.X = (int)this.Position2D.X;
                rectangle.Y = (int)this.Position2D.Y;
            }
            return rectangle;
        }

        public void PlayReversed()
        {
            this._playReversed = true;
            // Mirrors the index so the same point is shown from the other end; frame 1 of 5
            // becomes 3. The setter rebuilds the passed time, and Delay restarts at that frame's
            // full duration. Requires data and a current frame.
            this.CurrentFrameID = this.AnimationData.Animations[this.CurrentAnimationID].Frames.Count - this.CurrentFrameID - 1;
            this.Delay = this.CurrentFrame.Duration;
        }

        /// <summary>
        /// Every overload forwards to the virtual Render below, filling unspecified arguments from
        /// the current animation, frame, texture, flips, color and Position2D; a null size is
        /// passed when none is given.
        /// </summary>
        public void Render()
        {
            this.Render(0.0f);
        }

        public void Render(float priority)
        {
            this.Render(priority, this.CurrentAnimationID, this.CurrentFrameID);
        }

        public void Render(float priority, Vector2 size)
        {
            this.Render(this.Position2D, priority, this.CurrentAnimationID, this.CurrentFrameID, this.CurrentAnimationTextureID, this.HorizontalFlipped, this.VerticalFlipped, this.AnimColor, new Vector2?(size));
        }

        public void Render(float priority, int animation, int frame)
        {
            this.Render(priority, animation, frame, this.CurrentAnimationTextureID, this.AnimColor);
        }

        public void Render(float priority, int animation, int frame, int animationTexture, Color color)
        {
            this.Render(this.Position2D, priority, animation, frame, animationTexture, this.HorizontalFlipped, this.VerticalFlipped, color, new Vector2?());
        }

        public void Render(Vector2 pos, float priority)
        {
            this.Render(pos, priority, this.CurrentAnimationID, this.CurrentFrameID, this.CurrentAnimationTextureID, this.HorizontalFlipped, this.VerticalFlipped, this.AnimColor, new Vector2?());
        }

        public void Render(Vector2 pos, float priority, Vector2 size)
        {
            this.Render(pos, priority, this.CurrentAnimationID, this.CurrentFrameID, this.CurrentAnimationTextureID, this.HorizontalFlipped, this.VerticalFlipped, this.AnimColor, new Vector2?(size));
        }

        public virtual void Render(Vector2 pos, float priority, int animation, int frame, int animationTexture, bool horizontalFlip, bool verticalFlip, Color color, Vector2? size = null)
        {
            // Hidden objects, and the hidden phase of Visibility blinking, draw nothing.
            if (!this.VisibleAndRendered)
                return;
            if (this.AnimationData != null)
            {
                // Rotation, Scale and OverrideTexture always come from this object, not from the
                // arguments.
                this.AnimationData.Render(pos, animation, frame, animationTexture, horizontalFlip, verticalFlip, this.Rotation, priority, this.Scale, color, size, this.OverrideTexture);
            }
            else
            {
                // Without data, a purple 20 by 20 placeholder is drawn with its corner at pos,
                // since X and Y replace the initial offset.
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
            int result;
            return this.TryGetAnimationByName(name, out result);
        }

        public int GetAnimationByName(string name)
        {
            int result;
            // A missing name warns and returns -1; callers such as CurrentAnimationName pass that
            // value on.
            if (!this.TryGetAnimationByName(name, out result))
            {
                string str = string.Format("Animation named '{0}' does not exist.", name);
                AnimatedObject2d._log.Warn(str);
            }
            return result;
        }

        public bool TryGetAnimationByName(string name, out int result)
        {
            if (this.AnimationData != null && this.AnimationData.AnimationIndexesByName.TryGetValue(name, out result))
                return true;
            // Without data, or for an unknown name, the result is -1.
            result = -1;
            return false;
        }

        public Vector2 TransformPoint(Vector2 point)
        {
            // Maps a frame-local point into world space using the object's position, scale,
            // rotation and flips.
            return SyrirenMath.TransformPoint(point, this.Position2D, this.Scale, this.Rotation, this.HorizontalFlipped, this.VerticalFlipped);
        }

        public int GetAttackBoxCount()
        {
            AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
            // Zero when there is no current frame.
            return currentFrame == null ? 0 : currentFrame.AttackBoxes.Count;
        }

        public Rectangle GetAttackBox(int index, bool global = true)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                // An out-of-range index returns Rectangle.Empty.
                if (index >= 0 && index < currentFrame.AttackBoxes.Count)
                    return this.TransformBox(currentFrame.AttackBoxes[index].Box, global);
            }
            return Rectangle.Empty;
        }

        public Rectangle TransformBox(Rectangle rect, bool global = true)
        {
            // global chooses between world space and frame-local space; scale, rotation and flips
            // apply either way.
            return SyrirenMath.TransformBox(rect, global ? this.Position2D : Vector2.Zero, this.Scale, this.Rotation, this.HorizontalFlipped, this.VerticalFlipped);
        }

        public string GetAttackBoxName(int index)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                if (index >= 0 && index < currentFrame.AttackBoxes.Count)
                    return currentFrame.AttackBoxes[index].Name;
            }
            return "";
        }

        public bool TryGetAttackBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2dData.HitBox hitBox;
            if (this.AnimationData != null && this.CurrentFrame.AttackBoxesByName.TryGetValue(name, out hitBox))
            {
                // Always returns the box in world space.
                result = this.TransformBox(hitBox.Box, true);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        public Rectangle GetAttackBoxReach(int animID, string attackBoxName)
        {
            Rectangle rectangle = new Rectangle();
            if (this.AnimationData != null && animID >= 0 && animID < this.AnimationData.Animations.Count)
            {
                for (int frameIndex = 0; frameIndex < this.AnimationData.Animations[animID].Frames.Count; ++frameIndex)
                {
                    foreach (AnimatedObject2dData.HitBox hitBox in this.AnimationData.Animations[animID].Frames[frameIndex].AttackBoxes)
                    {
                        // Grows a union over every frame's box with that name, in untransformed
                        // frame space; (0,0,10,10) and (5,5,10,10) give (0,0,15,15). The result is
                        // empty if none match or the id is invalid.
                        if (hitBox.Name == attackBoxName)
                            rectangle = rectangle.IsEmpty ? hitBox.Box : Rectangle.Union(rectangle, hitBox.Box);
                    }
                }
            }
            return rectangle;
        }

        public int IndexOfMessage(int animID, string message, int startFrameID = 0)
        {
            if (this.AnimationData != null && animID >= 0 && animID < this.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = this.AnimationData.Animations[animID];
                // Returns the first frame at or after startFrameID holding a string message equal
                // to message, or -1.
                for (int frameIndex = startFrameID; frameIndex < animation.Frames.Count; ++frameIndex)
                {
                    foreach (AnimationMessage frameMessage in animation.Frames[frameIndex].Messages)
                    {
                        if (frameMessage is AnimationStringMessage stringMessage && stringMessage.Data == message)
                            return frameIndex;
                    }
                }
            }
            return -1;
        }

        public int LastIndexOfMessage(int animID, string message, int startFrameID = int.MaxValue)
        {
            if (this.AnimationData != null && animID >= 0 && animID < this.AnimationData.Animations.Count)
            {
                AnimatedObject2dData.Animation animation = this.AnimationData.Animations[animID];
                // The start is capped at the last frame, so the int.MaxValue default searches the
                // whole animation backwards.
                if (startFrameID > animation.Frames.Count - 1)
                    startFrameID = animation.Frames.Count - 1;
                for (int frameIndex = startFrameID; frameIndex >= 0; --frameIndex)
                {
                    foreach (AnimationMessage frameMessage in animation.Frames[frameIndex].Messages)
                    {
                        if (frameMessage is AnimationStringMessage stringMessage && stringMessage.Data == message)
                            return frameIndex;
                    }
                }
            }
            return -1;
        }

        public float GetTimeUntilMessage(int animID, string message, int startFrameID = 0)
        {
            int frameAtTime = this.IndexOfMessage(animID, message, startFrameID);
            // Time from the animation's start, not from startFrameID, until the matching frame
            // begins. Durations 0.1, 0.2, 0.3 with the message on frame 2 give 0.3; the result is
            // -1 when the message is absent.
            return frameAtTime < 0 ? -1f : this.GetAnimationDuration(animID, frameAtTime);
        }

        public int GetVulnerabilityBoxCount()
        {
            // Requires a current frame whenever data is loaded.
            return this.AnimationData != null ? this.CurrentFrame.VulnerabilityBoxes.Count : 0;
        }

        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                if (index >= 0 && index < currentFrame.VulnerabilityBoxes.Count)
                    return this.TransformBox(currentFrame.VulnerabilityBoxes[index].Box, global);
            }
            return Rectangle.Empty;
        }

        public string GetVulnerabilityBoxName(int index)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                if (index >= 0 && index < currentFrame.VulnerabilityBoxes.Count)
                    return currentFrame.VulnerabilityBoxes[index].Name;
            }
            return "";
        }

        public bool TryGetVulnerabilityBoxByName(string name, out Rectangle result)
        {
            AnimatedObject2dData.HitBox hitBox;
            if (this.AnimationData != null && this.CurrentFrame.VulnerabilityBoxesByName.TryGetValue(name, out hitBox))
            {
                // Uses the default global argument, so the box is in world space.
                result = this.TransformBox(hitBox.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        public int GetAnchorPointCount()
        {
            return this.AnimationData != null ? this.CurrentFrame.AnchorPoints.Count : 0;
        }

        public Vector2 GetAnchorPoint(int index, bool global = true)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                // Local points come straight from the frame; global ones go through
                // TransformPoint.
                if (index >= 0 && index < currentFrame.AnchorPoints.Count)
                    return !global ? this.CurrentFrame.AnchorPoints[index].Point : this.TransformPoint(this.CurrentFrame.AnchorPoints[index].Point);
            }
            // Falls back to Position2D in world space or to zero locally, which cannot be told
            // apart from a real anchor at that spot.
            return !global ? Vector2.Zero : this.Position2D;
        }

        public string GetAnchorName(int index)
        {
            if (this.AnimationData != null)
            {
                AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
                if (currentFrame != null && index >= 0 && index < currentFrame.AnchorPoints.Count)
                    return currentFrame.AnchorPoints[index].Name;
            }
            return "";
        }

        public bool TryGetAnchorPointByName(string name, out Vector2 result, bool global = true)
        {
            AnimatedObject2dData.Frame currentFrame = this.CurrentFrame;
            AnimatedObject2dData.AnchorPoint anchorPoint;
            // With no current frame this returns false and Vector2.Zero.
            if (currentFrame != null && currentFrame.AnchorPointsByName.TryGetValue(name, out anchorPoint))
            {
                result = !global ? anchorPoint.Point : this.TransformPoint(anchorPoint.Point);
                return true;
            }
            result = Vector2.Zero;
            return false;
        }

        public Vector2 FindAnimationFirstAnchor(int animID, string anchorName)
        {
            if (this.AnimationData == null || animID < 0 || animID >= this.AnimationCount)
                return Vector2.Zero;
            if (this.AnimationData != null)
            {
                // Returns the anchor with that name from the earliest frame that has it, in
                // untransformed frame coordinates; Vector2.Zero when no frame has it.
                for (int index = 0; index < this.AnimationData.Animations[animID].Frames.Count; ++index)
                {
                    AnimatedObject2dData.AnchorPoint anchorPoint;
                    if (this.AnimationData.Animations[animID].Frames[index].AnchorPointsByName.TryGetValue(anchorName, out anchorPoint))
                        return anchorPoint.Point;
                }
            }
            return Vector2.Zero;
        }

        public float GetAnimationDuration(int animID)
        {
            if (this.AnimationData == null || animID < 0 || animID >= this.AnimationCount)
                return 0.0f;
            float duration = 0.0f;
            // Sum of all frame durations; 0 for no data or an invalid id.
            for (int index = 0; index < this.AnimationData.Animations[animID].Frames.Count; ++index)
                duration += this.AnimationData.Animations[animID].Frames[index].Duration;
            return duration;
        }

        public float GetAnimationDuration(int animID, int lastFrame)
        {
            if (this.AnimationData == null || animID < 0 || animID >= this.AnimationCount)
                return 0.0f;
            float duration = 0.0f;
            // Sums frames 0 to lastFrame - 1, capped at the frame count; durations 0.1, 0.2, 0.3
            // with lastFrame 2 give 0.3, and a lastFrame of 0 or below gives 0.
            int count = lastFrame < this.AnimationData.Animations[animID].Frames.Count ? lastFrame : this.AnimationData.Animations[animID].Frames.Count;
            for (int index = 0; index < count; ++index)
                duration += this.AnimationData.Animations[animID].Frames[index].Duration;
            return duration;
        }

        public void StartShaderEffect()
        {
            AnimatedObject2dData animationData = this.AnimationData;
            if (animationData == null)
                return;
            // Passes the current texture id; nothing happens without data.
            animationData.StartShaderEffect(this.CurrentAnimationTextureID);
        }

        public void StopShaderEffect()
        {
            AnimatedObject2dData animationData = this.AnimationData;
            if (animationData == null)
                return;
            animationData.StopShaderEffect();
        }

        public void LogDump(string prefix)
        {
            // Writes a one-line snapshot of playback state at Info level, labeled with prefix.
            AnimatedObject2d._log.Info(string.Format("[{0}] Ready={1} Visible={2} Anim={3}({4}) Frame={5}/{6} PlaySpeed={7} Paused={8} Finished={9} Delay={10} HFlipped={11} VFlipped={12} Scale={13}", prefix, this.Ready, this.Visible, this.CurrentAnimationName, this.CurrentAnimationID, this.CurrentFrameID, this.CurrentAnimationFrameCount, this.PlaySpeed, this.Paused, this.Finished, this.Delay, this.HorizontalFlipped, this.VerticalFlipped, this.Scale));
        }

        public AnimatedObject2d Clone()
        {
            // Shallow copy: the clone shares the AnimationData instance and the current event
            // subscribers, while later changes to its own playback fields are independent.
            return (AnimatedObject2d)this.MemberwiseClone();
        }
        #endregion M E T H O D S

        #region E N U M S
        /// <summary>
        /// Stored as a byte in packets, so member order is part of the packet format. TextureSwap
        /// and ColorSwap alternate texture or color, and Visibility alternates drawing.
        /// </summary>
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
