/*
 * Plays frame-based 2D sprite animations described by an Animator2dData: it tracks the selected
 * animation, the frame index, the time left on that frame (Delay), the play direction and the
 * pause and finish flags, and Tick advances them by at most one frame per call. Assigning
 * AnimationSetPath loads data through Animator2dData.Load and hands it to SetAnimationData, which
 * rewinds playback and raises AnimationDataChanged. Whenever HasJustChangedFrame is set to true,
 * which Tick, animation changes, Replay and ReadPacket do, the new frame's string, audio and
 * custom messages are dispatched. Queries for attack boxes, vulnerability boxes, anchor points and
 * frame rects read the current frame and map it to global space with Position2D, Scale, Rotation
 * and the flip flags, and the Render overloads pass the same state to the data's draw call.
 * WritePacket and ReadPacket carry the playback and blink state in one fixed field order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NLog;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics.Resource;
using CalteRia.Helper;
using CalteRia.Scene;
using System.IO;

namespace CalteRia.Graphics.Animations
{
    /// <summary>
    /// Most members read AnimationData without a null check of their own, so they expect data to be
    /// set first; Ready reports whether it is.
    /// </summary>
    public class Animator2d : IReloadableAssetUser
    {
        /// <summary>
        /// When false, ProcessAnimationMessages returns at once, so entering a frame raises no
        /// events and plays no sounds. Reset clears it for a moment so that restarting the
        /// animation does not re-fire the first frame's messages.
        /// </summary>
        public bool EnableAnimationMessages { get; set; } = true;

        /// <summary>
        /// _currentAnimationID keeps its field default of 0, and because AnimationData starts as
        /// null, Ready is false until SetAnimationData or AnimationSetPath supplies data.
        /// </summary>
        public Animator2d()
        {
            PlaySpeed = 1.0f;
            Visible = true;
            Position2D = Vector2.Zero;
            HasJustChangedFrame = false;
            HorizontalFlipped = false;
            VerticalFlipped = false;
            Delay = 0.0f;
            Finished = false;
            IsBlinking = false;
            AnimColor = Color.White;
            IsVisibleOnScreen = true;
            IsAudibleOnScreen = true;
            AnimationData = null;
            AlignScreen = false;
            OverrideTexture = null;
            Scale = 1.0f;
        }

        #region Public properties

        public bool AlignScreen { get; set; }
        /// <summary>
        /// Scales the time taken off Delay in Tick, so 2.0 plays each frame in half its authored
        /// duration and 0.5 in twice it. Play overwrites it on every call.
        /// </summary>
        public float PlaySpeed { get; set; }

        /// <summary>
        /// Override texture to draw the animation with. Only applied when rendering, does not affect AnimationData or whatever.
        /// </summary>
        public Texture2D OverrideTexture { get; set; }

        #region Anim events
        /// <summary>
        /// Data necessary to animate
        /// </summary>
        public Animator2dData AnimationData { get; set; }

        /// <summary>
        /// Raised once for each string message on a frame as it is entered, carrying the message's
        /// Data text.
        /// </summary>
        public event System.EventHandler<AnimationStringMessageEventArgs> AnimationStringMessageTriggered;

        /// <summary>
        /// Raised once for each custom message on a frame as it is entered, with the whole message
        /// in the event args.
        /// </summary>
        public event System.EventHandler<AnimationCustomMessageEventArgs> AnimationCustomMessageTriggered;

        #endregion

        /// <summary>
        /// Gates only audio messages; string and custom messages are still raised while it is
        /// false. Init sets it to true and the AnimationSetPath setter turns it off for the
        /// duration of a load.
        /// </summary>
        public bool AudioMessageEnabled { get; set; }
        public Color AnimColor { get; set; }

        public bool IsVisibleOnScreen { get; set; }
        /// <summary>
        /// An audio message is played only when this, Visible and AudioMessageEnabled are all true
        /// and the context is not loading.
        /// </summary>
        public bool IsAudibleOnScreen { get; set; }

        // Animation blinking.
        public bool IsBlinking { get; private set; }

        /// <summary>
        /// True once animation data has been assigned; it does not check that the data holds any
        /// animations.
        /// </summary>
        public bool Ready { get { return AnimationData != null; } }

        /// <summary>
        /// Seconds of unscaled deltaTime between blink toggles, compared against the accumulated
        /// _blinkTimer in Tick.
        /// </summary>
        public float BlinkTime { get; set; }
        /// <summary>
        /// Texture index shown during the on phase of a TextureSwap blink.
        /// </summary>
        public int BlinkTexture { get; set; }
        /// <summary>
        /// Color used during the on phase of a ColorSwap blink.
        /// </summary>
        public Color BlinkColor { get; set; }

        /// <summary>
        /// Switching type first restores whatever the old type changed (texture or color), then
        /// captures the current texture or color as the value to return to, and restarts the blink
        /// cycle in its off phase. For example, going from ColorSwap to TextureSwap puts AnimColor
        /// back to the saved color before the current texture id is saved.
        /// </summary>
        public BlinkTypes BlinkType
        {
            get { return _blinkType; }
            set
            {
                if (_blinkType == BlinkTypes.TextureSwap && value != BlinkTypes.TextureSwap)
                {
                    _currentAnimationTexture = _blinkOriginalTexture;
                }
                else if (_blinkType == BlinkTypes.ColorSwap && value != BlinkTypes.ColorSwap)
                {
                    AnimColor = _blinkOriginalColor;
                }

                _blinkType = value;
                if (_blinkType == BlinkTypes.TextureSwap)
                {
                    _blinkOriginalTexture = _currentAnimationTexture;
                }
                else if (_blinkType == BlinkTypes.ColorSwap)
                {
                    _blinkOriginalColor = AnimColor;
                }
                IsBlinking = false;
                _blinkTimer = 0.0f;
            }
        }

        /// <summary>
        /// Always returns the first texture of the data, whatever CurrentAnimationTextureID is set
        /// to.
        /// </summary>
        public Texture2D Texture => AnimationData.Textures[0];

        /// <summary>
        /// A null or empty path is stored without loading anything, and any data already assigned
        /// stays in place.
        /// </summary>
        public string AnimationSetPath
        {
            get { return _animationSetPath; }
            set
            {
                // Disable the message audio so no ungodly amount of messages are played on the frame this object is spawned.
                bool orignalAudioSetting = AudioMessageEnabled; AudioMessageEnabled = false;

                _animationSetPath = value;
                if (!string.IsNullOrEmpty(value))
                {
                    SetAnimationData(LoadAnimationData());
                }

                // Reset back so any message we run into is played.
                AudioMessageEnabled = orignalAudioSetting;
            }
        }

        /// <summary>
        /// Returns the loaded data without applying it; the caller passes the result to
        /// SetAnimationData. isReload is forwarded to Animator2dData.Load together with this
        /// animator.
        /// </summary>
        public Animator2dData LoadAnimationData(bool isReload = false)
        {
            return Animator2dData.Load(this, _animationSetPath, isReload);
        }
        
        /// <summary>
        /// While true, Tick returns after the blink update without counting down Delay or advancing
        /// frames. Stop and reaching the end of a CycleOnLastFrame animation set it; Resume, Replay
        /// and selecting another animation clear it.
        /// </summary>
        public bool Paused { get; set; }
        /// <summary>
        /// Tick clears this at the start of each unpaused call. A looping animation therefore
        /// reports Finished for exactly one tick at its end before it wraps, while a
        /// CycleOnLastFrame animation pauses itself, so the flag stays true until something resumes
        /// or restarts playback.
        /// </summary>
        public bool Finished { get; private set; }
        /// <summary>
        /// Sum of the durations of the frames before the current one. The CurrentFrameID setter
        /// recomputes it, Tick adds the duration of each frame it leaves, and a wrap resets it to
        /// 0.
        /// </summary>
        public float TimeToCurrentFrame { get; set; }

        /// <summary>
        /// Elapsed time is the time of the frames already passed plus the part of the current frame
        /// used up. With frame durations 0.1 and 0.2, on frame 1 with Delay 0.05 this gives 0.1 +
        /// 0.2 - 0.05 = 0.25.
        /// </summary>
        public float CurrentTimeInAnimation => TimeToCurrentFrame + CurrentFrame.Duration - Delay;
        /// <summary>
        /// Seconds left on the current frame. Tick lowers it by deltaTime * PlaySpeed and moves on
        /// once it drops below DelayEpsilon.
        /// </summary>
        public float Delay { get; set; }

        /// <summary>
        /// Selecting the id that is already current only unpauses and shows the animator; playback
        /// restarts only when the value differs. Reset and SetAnimationData store -1 first to force
        /// a restart of the same id.
        /// </summary>
        public int CurrentAnimationID
        {
            get { return _currentAnimationID; }
            set
            {
                // A negative id selects animation 0 and returns without the frame and timer reset
                // done further down.
                if (value < 0)
                {
                    _currentAnimationID = 0;
                    if (!ContextManager.Singleton.EditorMode)
                        _log.Warn("Animation id '{0}' is not valid for animation project '{1}'.", value, PathManager.GetFolderSafe(AnimationSetPath));
                    return;
                }
                // Without data the request is dropped, and the stored id keeps its previous value.
                if (AnimationData == null)
                    return;

                Paused = false;
                Visible = true;

                // The old name is looked up only when the animation debug log is on, since it is
                // used for nothing else.
                string oldAnimName = "";
                if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.GameObject.Enabled &&
                    DebugSettings.Singleton.LogOutput.GameObject.Animation && CurrentAnimationID >= 0)
                {
                    oldAnimName = CurrentAnimationName;
                }

                if (_currentAnimationID != value)
                {
                    // An id past the end falls back to animation 0 with a warning; for example, id
                    // 4 in a set of 3 selects animation 0.
                    if (AnimationData.Animations.Count <= value)
                    {
                        _currentAnimationID = 0;
                        if (!ContextManager.Singleton.EditorMode)
                            _log.Warn("Animation id '{0}' is not valid for animation project '{1}' which contains {2} animations.", value, PathManager.GetFolderSafe(AnimationSetPath), AnimationData.Animations.Count);
                    }
                    else
                        _currentAnimationID = value;

                    // Everything from here on restarts playback at frame 0 going forward and
                    // clears the end-of-animation state.
                    _playReversed = false;
                    _currentFrame = 0;
                    _loopedOnce = false;
                    // Clearing the remembered looping sound stops Tick from requesting it again
                    // for the new animation.
                    _loopingSound = null;
                    TimeToCurrentFrame = 0.0f;
                    Finished = false;
                    // The per-animation flags are copied into the animator's own properties, so
                    // changes made to those properties last only until the next animation change.
                    CycleOnLastFrame = AnimationData.Animations[_currentAnimationID].CycleOnLastFrame;
                    FreezeOnAllowedFrames = AnimationData.Animations[_currentAnimationID].FreezeOnAllowedFrames;
                    LoopFrame = AnimationData.Animations[_currentAnimationID].LoopFrame;
                    // Delay must be set after _currentFrame is reset so that CurrentFrame resolves
                    // to frame 0 of the new animation.
                    Delay = CurrentFrame.Duration;
                    // Setting this last, after _loopedOnce is cleared, lets the first frame's
                    // messages fire, including those marked OnlyTriggerOnce.
                    HasJustChangedFrame = true;

                    if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.GameObject.Enabled &&
                        DebugSettings.Singleton.LogOutput.GameObject.Animation)
                    {
                        // The name is taken from the stored id, which is always in range after the
                        // fallback above.
                        _log.Debug("[ANIM] Anim change - was {0}, requested {1} ({2}), current {3}", 
                            oldAnimName, AnimationData.Animations[_currentAnimationID].Name, value, CurrentAnimationName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null without data; otherwise it indexes the animation list directly by the
        /// stored id.
        /// </summary>
        public Animator2dData.Animation CurrentAnimation
        {
            get
            {
                if (AnimationData == null)
                    return null;
                return AnimationData.Animations[CurrentAnimationID];
            }
        }

        /// <summary>
        /// The setter resolves the name through GetAnimationByName. An unknown name yields -1,
        /// which the ID setter turns into animation 0 through its negative-id branch, without the
        /// usual frame reset.
        /// </summary>
        public string CurrentAnimationName
        {
            get
            {
                if (AnimationData == null)
                    return "";
                return CurrentAnimation.Name;
            }
            set
            {
                CurrentAnimationID = GetAnimationByName(value);
            }
        }

        /// <summary>
        /// The number of available animations under the current animation path.
        /// </summary>
        public int AnimationCount
        {
            get
            {
                // Zero when no data is assigned, so range checks against it fail for every id.
                return AnimationData != null ? AnimationData.Animations.Count : 0;
            }
        }

        /// <summary>
        /// Values outside the data's texture list become 0, for example 5 with 3 textures gives 0.
        /// Assignments are ignored while no data is set.
        /// </summary>
        public int CurrentAnimationTextureID
        {
            get { return _currentAnimationTexture; }
            set
            {
                if (AnimationData != null)
                    _currentAnimationTexture = 0 <= value && value < AnimationData.Textures.Count ? value : 0;
            }
        }

        /// <summary>
        /// Raised at the end of SetAnimationData with null event args, after playback has been
        /// rewound.
        /// </summary>
        public event System.EventHandler AnimationDataChanged;

        /// <summary>
        /// The minimum ID to cycle through all available animation textures.
        /// </summary>
        public int AnimationTextureIDMin => 0;

        /// <summary>
        /// The maximum ID to cycle through all available animation textures.
        /// </summary>
        public int AnimationTextureIDMax => AnimationData == null ? 0 : (AnimationData.Textures.Count - 1);

        /// <summary>
        /// Each row of the palette texture is one palette, so valid indices run from 0 to Height -
        /// 1 and anything else becomes 0. Without a palette texture assignments are ignored.
        /// </summary>
        public int CurrentShaderPaletteIndex
        {
            get { return _currentShaderPaletteIndex; }
            set
            {
                if (AnimationData != null && AnimationData.ShaderPaletteTexture != null)
                    _currentShaderPaletteIndex = 0 <= value && value < AnimationData.ShaderPaletteTexture.Height ?
                        value : 0;
            }
        }

        /// <summary>
        /// When a palette texture exists, the cycling range starts at row 1, although the setter
        /// also accepts 0.
        /// </summary>
        public int ShaderPaletteIndexMin => AnimationData == null || AnimationData.ShaderPaletteTexture == null ? 0 : 1;

        /// <summary>
        /// Last palette row, or 0 when there is no palette texture.
        /// </summary>
        public int ShaderPaletteIndexMax => AnimationData == null || AnimationData.ShaderPaletteTexture == null ?
            0 : (AnimationData.ShaderPaletteTexture.Height - 1);

        /// <summary>
        /// The duration of the current animation.
        /// </summary>
        public float CurrentAnimationDuration => GetAnimationDuration(CurrentAnimationID);


        /// <summary>
        /// Clamps into the current animation's frame range and rebuilds TimeToCurrentFrame from the
        /// preceding durations. With durations 0.1, 0.1 and 0.2, assigning 7 gives frame 2 and time
        /// 0.2. Delay is left alone and no messages fire, so callers set Delay themselves.
        /// </summary>
        public int CurrentFrameID
        {
            get { return _currentFrame; }
            set
            {
                _currentFrame = SyrirenMath.Clamp(value, 0, CurrentAnimationFrameCount - 1);
                TimeToCurrentFrame = 0.0f;
                for (int i = 0; i < _currentFrame; ++i)
                {
                    TimeToCurrentFrame += AnimationData.Animations[_currentAnimationID].Frames[i].Duration;
                }
            }
        }

        /// <summary>
        /// Zero without data; otherwise the frame count of the selected animation.
        /// </summary>
        public int CurrentAnimationFrameCount
        {
            get
            {
                if (AnimationData == null)
                    return 0;
                return CurrentAnimation.Frames.Count;
            }
        }

        /// <summary>
        /// Null when no animation is selected or the stored frame index falls outside its frame
        /// list.
        /// </summary>
        public Animator2dData.Frame CurrentFrame
        {
            get
            {
                if (CurrentAnimation != null && CurrentFrameID >= 0 && CurrentFrameID < CurrentAnimation.Frames.Count)
                    return CurrentAnimation.Frames[CurrentFrameID];
                return null;
            }
            
        }

        /// <summary>
        /// When true, reaching the end of the animation holds the last frame and pauses instead of
        /// looping.
        /// </summary>
        public bool CycleOnLastFrame { get; set; }
        /// <summary>
        /// Frame index a forward-playing looping animation restarts from after it reaches its end.
        /// </summary>
        public int LoopFrame { get; set; }
        public bool FreezeOnAllowedFrames { get; set; }

        public bool HorizontalFlipped { get; set; }
        public bool VerticalFlipped { get; set; }

        /// <summary>
        /// Tick clears this at the start of each call, so it is true only during the tick in which
        /// a frame was entered. Every assignment of true dispatches the current frame's messages,
        /// including a repeat assignment to the same frame.
        /// </summary>
        public bool HasJustChangedFrame
        {
            get { return _hasJustChangedFramed; }
            private set
            {
                _hasJustChangedFramed = value;
                if (value && CurrentFrame != null)
                    ProcessAnimationMessages(CurrentFrame);
            }
        }

        public bool Visible { get; set; }

        /// <summary>
        /// With the Visibility blink type the animator is drawn only during the blink's on phase,
        /// so it appears and disappears every BlinkTime seconds.
        /// </summary>
        public virtual bool VisibleAndRendered => Visible && (BlinkType != BlinkTypes.Visibility || IsBlinking);

        /// <summary>
        /// Changed only through the SetPosition overloads.
        /// </summary>
        public Vector2 Position2D { get; private set; }

        public float Rotation { get; set; }

        public float Scale { get; set; }

        public bool IsPlayingReversed { get { return _playReversed; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Restores the blink settings to their defaults (no blinking, 0.1 s interval), resumes
        /// forward play and re-enables audio messages before initialising the data. A path without
        /// loaded data only logs a warning.
        /// </summary>
        public void Init()
        {
            Visible = true;

            BlinkType = BlinkTypes.None;
            BlinkTexture = 0;
            BlinkColor = Color.White;
            BlinkTime = 0.1f;

            _playReversed = false;
            AudioMessageEnabled = true;

            if (AnimationData != null)
                AnimationData.Init();
            else if (!string.IsNullOrEmpty(AnimationSetPath))
                _log.Warn("Could not init animation data for anim set '{0}' since it's not loaded yet.", AnimationSetPath);
        }

        public void Uninit()
        {}

        /// <summary>
        /// Restarts the current animation from frame 0 with messages muted, then returns the visual
        /// state to defaults. Max guards against a stored id of -1, and storing -1 forces the ID
        /// setter into its change branch. The texture and palette resets are ignored by their
        /// setters while no data is loaded.
        /// </summary>
        public void Reset()
        {
            bool originalMessageSetting = EnableAnimationMessages;
            EnableAnimationMessages = false;
            int currAnimId = System.Math.Max(_currentAnimationID, 0);
            _currentAnimationID = -1;
            CurrentAnimationID = currAnimId;
            EnableAnimationMessages = originalMessageSetting;
            AnimColor = Color.White;
            CurrentAnimationTextureID = AnimationTextureIDMin;
            CurrentShaderPaletteIndex = ShaderPaletteIndexMin;
            BlinkType = BlinkTypes.None;
            BlinkTexture = 0;
            BlinkColor = Color.White;
            BlinkTime = 0.1f;
            Scale = 1.0f;
            HorizontalFlipped = false;
            VerticalFlipped = false;
            Rotation = 0.0f;
            PlaySpeed = 1.0f;
            _loopedOnce = false;
            _loopingSound = null;
        }

        /// <summary>
        /// The stored id is clamped to the new data's animation count. For example, id 5 with 3
        /// animations clamps to 2, and since 5 &gt; 2 the animation is reselected even when reset
        /// is false. When reset is false and the id is still in range, the id is kept and only the
        /// frame and timers are rewound. Delay ends at 0 in both cases, so the first Tick moves on
        /// from frame 0 immediately.
        /// </summary>
        public void SetAnimationData(Animator2dData data, bool reset = true)
        {
            AnimationData = data;
            _currentFrame = 0;
            TimeToCurrentFrame = 0.0f;
            int currAnimID;
            if (AnimationData != null && AnimationData.Animations.Count > 0)
                currAnimID = SyrirenMath.Clamp(_currentAnimationID, 0, AnimationData.Animations.Count - 1);
            else
                currAnimID = 0;
            if (reset || _currentAnimationID > currAnimID)
            {
                _currentAnimationID = -1;
                CurrentAnimationID = currAnimID;
                CurrentAnimationTextureID = AnimationTextureIDMin;
                CurrentShaderPaletteIndex = ShaderPaletteIndexMin;
            }
            Delay = 0.0f;
            Finished = false;
            
            AnimationDataChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Processes all messages that are on the specified animation frame by calling an event with the data if enough
        /// time has passed since the last time that frame was played.
        /// </summary>
        private void ProcessAnimationMessages(Animator2dData.Frame frame)
        {
            // Messages are suppressed when disabled on this animator, when there is no frame, when
            // the active scene disables them, and in editor mode.
            if (!EnableAnimationMessages || frame == null ||
                (Scene2d.Active != null && Scene2d.Active.AnimationMessagesDisabled) ||
                ContextManager.Singleton.EditorMode)
                return;

            var messages = frame.Messages;

            for (int i = 0; i < messages.Count; i++)
            {
                var message = messages[i];

                // Once the animation has wrapped at least once, messages marked OnlyTriggerOnce
                // are skipped until another animation is selected, since Replay leaves _loopedOnce
                // set.
                if (message.OnlyTriggerOnce && _loopedOnce)
                    continue;

                // Message types other than these three are ignored.
                switch (message)
                {
                    case AnimationStringMessage mStr:
                        AnimationStringMessageTriggered?.Invoke(this, new AnimationStringMessageEventArgs(mStr.Data));
                        break;
                    case AnimationAudioMessage mAud:
                        // The loading check keeps sounds from playing while the context is still
                        // loading.
                        if (!AudioMessageEnabled || !Visible || !IsAudibleOnScreen || ContextManager.Singleton.Loading)
                            break;

                        // A looping sound is remembered so that Tick requests it again on every
                        // tick while the animator is visible.
                        if (AudioManagerBase.Singleton.IsSoundLooped(mAud.SndID))
                            _loopingSound = mAud.SndID;

                        AudioManagerBase.Singleton.PlaySound(mAud.SndID, -1);
                        break;
                    case AnimationCustomMessage mCustom:
                        AnimationCustomMessageTriggered?.Invoke(this, new AnimationCustomMessageEventArgs(mCustom));
                        break;
                }
            }
        }

        /// <summary>
        /// Clears all specified custom message handlers
        /// </summary>
        public void ClearAnimMessageHandler()
        {
            // Removes every subscriber of both message events, not just those added by one caller.
            AnimationStringMessageTriggered = null;
            AnimationCustomMessageTriggered = null;
        }

        public void SetPosition(Vector2 pos)
        {
            Position2D = pos;
        }

        public void SetPosition(Vector3 pos)
        {
            Position2D = SyrirenMath.To2D(pos);
        }

        /// <summary>
        /// ReadPacket must read the fields in exactly this order: a flag, then rotation, two flip
        /// flags, animation id and frame id as shorts, the reverse flag, the blink type as a byte,
        /// and the four blink fields only when the type is not None. Ids must fit in a short and
        /// the saved blink texture in a byte to arrive unchanged.
        /// </summary>
        public void WritePacket(BinaryWriter packetWriter)
        {
            // The leading flag combines visibility and data presence; when it is false nothing
            // else is written.
            packetWriter.Write(Visible && AnimationData != null);
            if (Visible && AnimationData != null)
            {
                packetWriter.Write(Rotation);
                packetWriter.Write(HorizontalFlipped);
                packetWriter.Write(VerticalFlipped);
                packetWriter.Write((short)CurrentAnimationID);
                packetWriter.Write((short)CurrentFrameID);
                packetWriter.Write(_playReversed);
                packetWriter.Write((byte)_blinkType);
                if(_blinkType != BlinkTypes.None)
                {
                    packetWriter.Write(_blinkOriginalColor.PackedValue);
                    packetWriter.Write((byte)_blinkOriginalTexture);
                    packetWriter.Write(IsBlinking);
                    packetWriter.Write(_blinkTimer);
                }
            }
        }

        /// <summary>
        /// With ignore set, the fields are still read so the stream stays aligned for whatever
        /// follows, but none of them is applied.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader, bool ignore = false)
        {
            bool visible = packetReader.ReadBoolean();
            if (!ignore)
                Visible = visible;
            if (visible)
            {
                float rotation = packetReader.ReadSingle();
                bool flipped = packetReader.ReadBoolean();
                bool vFlipped = packetReader.ReadBoolean();
                short animationID = packetReader.ReadInt16();
                short frameID = packetReader.ReadInt16();
                bool reversed = packetReader.ReadBoolean();
                // The blink fields keep these defaults when the packet carries no blink data.
                uint color = 0;
                byte texture = 0;
                bool isBlinking = false;
                float blinkTimer = 0.0f;
                BlinkTypes blinkType = (BlinkTypes)packetReader.ReadByte();
                if (blinkType != BlinkTypes.None)
                {
                    color = packetReader.ReadUInt32();
                    texture = packetReader.ReadByte();
                    isBlinking = packetReader.ReadBoolean();
                    blinkTimer = packetReader.ReadSingle();
                }
                if (!ignore)
                {
                    int prevFrame = CurrentFrameID, prevAnimID = CurrentAnimationID;
                    Rotation = rotation;
                    HorizontalFlipped = flipped;
                    VerticalFlipped = vFlipped;
                    // A different animation id restarts playback and fires frame 0's messages
                    // before the frame id is applied.
                    CurrentAnimationID = animationID;
                    CurrentFrameID = frameID;
                    _playReversed = reversed;
                    // The field is written directly, bypassing the BlinkType setter, so no
                    // original texture or color is restored or captured here.
                    _blinkType = blinkType;
                    if(_blinkType != BlinkTypes.None)
                    {
                        _blinkOriginalColor.PackedValue = color;
                        _blinkOriginalTexture = texture;
                        IsBlinking = isBlinking;
                        _blinkTimer = blinkTimer;
                    }
                    // Messages fire for the received frame only if it lies ahead of the previous
                    // one or the animation changed. For example, going from frame 3 to 5 fires
                    // frame 5's messages once and frame 4's never, while a wrap from 5 back to 2
                    // fires nothing.
                    HasJustChangedFrame = prevFrame < CurrentFrameID || prevAnimID != CurrentAnimationID;
                }
            }
        }

        /// <summary>
        /// Returns the elapsed fraction of the current animation. With durations 0.1, 0.1 and 0.2
        /// (total 0.4), frame 2 with Delay 0.1 gives (0.2 - 0.1) + 0.2 = 0.3, so the result is
        /// 0.75.
        /// </summary>
        public float GetCurrentAnimTimeRatio()
        {
            float totalTime = GetAnimationDuration(CurrentAnimationID);
            float currTime = CurrentFrame.Duration- (float)Delay;
            for (int i = 0; i < CurrentFrameID; ++i)
            {
                currTime += AnimationData.Animations[CurrentAnimationID].Frames[i].Duration;
            }
            return currTime / totalTime;
        }

        /// <summary>
        /// Subtracts frame durations until the remaining time turns negative. With durations 0.1,
        /// 0.1 and 0.2, time 0.15 gives frame 1, a time exactly on a boundary belongs to the later
        /// frame, and times past the end give the last frame. A negative animationId means the
        /// current animation.
        /// </summary>
        public int GetFrameIDAtTime(float time, int animationId = -1)
        {
            var anim = animationId < 0 ? CurrentAnimation : AnimationData.Animations[animationId];
            for (int i = 0; i < anim.Frames.Count; ++i)
            {
                time -= anim.Frames[i].Duration;
                if (time < 0)
                    return i;
            }
            return anim.Frames.Count - 1;
        }

        /// <summary>
        /// An unknown name only logs a warning and leaves the animation unchanged. With keepFrame
        /// the previous frame index (clamped to the new animation's length) and remaining delay are
        /// carried over. Without it, a new animation has already been restarted by the ID setter,
        /// while replaying the same name restarts it through Replay. PlaySpeed is set in every
        /// case.
        /// </summary>
        public void Play(string name, bool keepFrame = false, float speed = 1.0f, string requesterName = "")
        {
            int prevFrameID = CurrentFrameID;
            float prevDelay = Delay;
            int prevAnimationID = CurrentAnimationID;
            int newAnimationID = GetAnimationByName(name, requesterName);
            if (newAnimationID >= 0)
            {
                CurrentAnimationID = newAnimationID;
            }
            bool isDifferentAnimation = CurrentAnimationID != prevAnimationID;
            if (keepFrame)
            {
                CurrentFrameID = prevFrameID;
                Delay = prevDelay;
            }
            else if (!isDifferentAnimation)
            {
                Replay();
            }
            PlaySpeed = speed;
        }

        /// <summary>
        /// Restarts from frame 0, or from the last frame when playing reversed, and fires that
        /// frame's messages. It does nothing when no current frame exists.
        /// </summary>
        public void Replay(bool resetReversed = false)
        {
            if (CurrentFrame != null)
            {
                if (resetReversed)
                    _playReversed = false;
                _currentFrame = _playReversed ? (CurrentAnimationFrameCount - 1) : 0;
                HasJustChangedFrame = true;
                TimeToCurrentFrame = 0.0f;
                Visible = true;
                Paused = false;
                Finished = false;
                Delay = CurrentFrame.Duration;
            }
        }

        /// <summary>
        /// Stop and Resume change only visibility and pausing; the frame and remaining delay stay
        /// as they were.
        /// </summary>
        public void Stop()
        {
            Visible = false;
            Paused = true;
        }

        public void Resume()
        {
            Visible = true;
            Paused = false;
        }

        /// <summary>
        /// Advances at most one frame per call. Overshoot is dropped: with Delay 0.05 and a scaled
        /// step of 0.2, Delay reaches -0.15, the next frame is entered and Delay is reloaded with
        /// that frame's full duration.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            // Animation blinking.
            if (BlinkType != BlinkTypes.None)
            {
                // The blink timer uses unscaled deltaTime and runs before the pause check, so
                // blinking continues while the animation is paused.
                _blinkTimer += deltaTime;
                if (_blinkTimer > BlinkTime)
                {
                    // Each toggle switches between the on phase (blink texture or color) and the
                    // off phase (the saved original).
                    IsBlinking = !IsBlinking;
                    _blinkTimer = 0.0f;
                    switch (BlinkType)
                    {
                        case BlinkTypes.TextureSwap:
                            _currentAnimationTexture = IsBlinking ? BlinkTexture : _blinkOriginalTexture;
                            break;
                        case BlinkTypes.ColorSwap:
                            AnimColor = IsBlinking ? BlinkColor : _blinkOriginalColor;
                            break;
                    }
                }
            }

            // Cleared before the pause check, so a paused animator never reports a frame change.
            HasJustChangedFrame = false;

            if (Paused || AnimationData == null)
                return;

            // Remembers whether the previous tick ended the animation, which decides whether this
            // tick wraps.
            bool wasFinished = Finished;

            Finished = false;

            Delay -= deltaTime * PlaySpeed;

            // The remembered looping sound is requested again on every unpaused tick while
            // visible.
            if (_loopingSound != null && Visible)
            {
                AudioManagerBase.Singleton.PlaySound(_loopingSound, -1);
            }

            if (Delay < DelayEpsilon)
            {
                Delay = 0.0f;
                var animData = AnimationData.Animations[_currentAnimationID];
                // The end is the last frame when playing forward and frame 0 when playing
                // reversed.
                if (!_playReversed && _currentFrame + 1 >= animData.Frames.Count ||
                    _playReversed && _currentFrame == 0)
                {
                    // TimeToCurrentFrame then covers the last frame too and equals the full
                    // duration; because Paused is set, the next Tick returns before clearing
                    // Finished.
                    if (CycleOnLastFrame)
                    {
                        TimeToCurrentFrame += CurrentFrame.Duration;
                        Paused = true;
                        Finished = true;
                    }
                    else
                    {
                        // A non-cycling animation first spends one tick reporting Finished with
                        // Delay left at 0; the following tick sees wasFinished and wraps.
                        _loopedOnce = true;
                        if (wasFinished)
                        {
                            // Reversed playback wraps to the last frame, forward playback to
                            // LoopFrame, and TimeToCurrentFrame restarts at 0 in both cases.
                            _currentFrame = _playReversed ? (animData.Frames.Count - 1) : LoopFrame;
                            TimeToCurrentFrame = 0.0f;
                            HasJustChangedFrame = true;
                        }
                        else
                        {
                            Finished = true;
                        }
                    }
                }
                else
                {
                    TimeToCurrentFrame += CurrentFrame.Duration;
                    if (_playReversed)
                    {
                        _currentFrame--;
                    }
                    else
                    {
                        _currentFrame++;
                    }
                    
                    HasJustChangedFrame = true;
                }

                // Delay is reloaded only when a frame was entered; when the end is reached without
                // wrapping it stays 0, so the next tick runs the end check again at once.
                if (HasJustChangedFrame)
                    Delay = CurrentFrame.Duration;
            }
        }

        /// <summary>
        /// Returns the global rect for the current animation frame.
        /// </summary>
        public Rectangle GetCurrentFrameRect(bool global = true)
        {
            return GetFrameRect(_currentAnimationID, _currentFrame, global);
        }

        /// <summary>
        /// Returns global coordinates of the requested animation frame.
        /// </summary>
        public Rectangle GetFrameRect(int animationIndex, int frameIndex, bool global = true)
        {
            // Uses the frame's Rect for its size and its Pos for the corner, then maps the result
            // through TransformBox. An invalid animation or frame gives a 20 by 20 box at the
            // origin, or at Position2D when global is set.
            if (AnimationData != null && animationIndex >= 0 && animationIndex < AnimationData.Animations.Count)
            {
                var anim = AnimationData.Animations[animationIndex];
                if (frameIndex >= 0 && frameIndex < anim.Frames.Count)
                {
                    Rectangle frameRect = anim.Frames[frameIndex].Rect;
                    Vector2 framePos = anim.Frames[frameIndex].Pos;
                    frameRect.X = (int)framePos.X;
                    frameRect.Y = (int)framePos.Y;
                    return TransformBox(frameRect, global);
                }
            }

            Rectangle rect = new Rectangle(0, 0, 20, 20);
            if (global)
            {
                rect.X = (int)Position2D.X;
                rect.Y = (int)Position2D.Y;
            }
            return rect;
        }

        /// <summary>
        /// Reverses the current animation.
        /// </summary>
        public void PlayReversed()
        {
            // The frame index is mirrored, so with 5 frames frame 1 becomes frame 3, and the new
            // frame gets its full duration. No messages fire for it.
            _playReversed = true;
            CurrentFrameID = AnimationData.Animations[CurrentAnimationID].Frames.Count - CurrentFrameID - 1;
            Delay = CurrentFrame.Duration;
        }

        /// <summary>
        /// Replays the current animation. Useful for when an onplayreversed animation has been aborted prematurely.
        /// </summary>
        public void PlayForward()
        {
            _playReversed = false;
            // Mirrors the frame index the same way as PlayReversed, so calling both in turn
            // returns to the original index.
            CurrentFrameID = AnimationData.Animations[CurrentAnimationID].Frames.Count - CurrentFrameID - 1;
            Delay = CurrentFrame.Duration;
        }

        /// <summary>
        /// Renders the current animation frame at Position2D.
        /// </summary>
        public void Render()
        {
            // Each Render overload fills in any argument it lacks from the animator's current
            // state and ends in the full overload below.
            Render(0.0f);
        }

        /// <summary>
        /// Renders the current animation frame at Position2D.
        /// </summary>
        /// <param name="priority">Sets the render priority.</param>
        public void Render(float priority)
        {
            Render(priority, CurrentAnimationID, CurrentFrameID);
        }

        public void Render(float priority, Vector2 size)
        {
            Render(Position2D, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID,
                CurrentShaderPaletteIndex, HorizontalFlipped, VerticalFlipped, AnimColor, size);
        }

        /// <summary>
        /// Renders an animation frame at Position2D.
        /// </summary>
        /// <param name="priority">Render priority.</param>
        /// <param name="animation">The index of the animation to render.</param>
        /// <param name="frame">The index of the frame in the animation sequence to render.</param>
        public void Render(float priority, int animation, int frame)
        {
            Render(priority, animation, frame, CurrentAnimationTextureID, CurrentShaderPaletteIndex, AnimColor);
        }

        public void Render(float priority, int animation, int frame, int animationTexture, int shaderPaletteIndex, Color color)
        {
            Render(Position2D, priority, animation, frame, animationTexture, shaderPaletteIndex, 
                HorizontalFlipped, VerticalFlipped, color);
        }

        /// <summary>
        /// Renders the current animation frame at the specified position.
        /// </summary>
        /// <param name="pos">The position to render at.</param>
        /// <param name="priority">Render priority.</param>
        public void Render(Vector2 pos, float priority)
        {
            Render(pos, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID, 
                CurrentShaderPaletteIndex, HorizontalFlipped, VerticalFlipped, AnimColor);
        }

        /// <summary>
        /// Renders an animation frame at the specified position.
        /// </summary>
        /// <param name="pos">The position to render at.</param>
        /// <param name="priority">Render priority.</param>
        /// <param name="animation">The index of the animation to render.</param>
        /// <param name="frame">The index of the frame in the animation sequence to render.</param>
        public void Render(Vector2 pos, float priority, int animation, int frame)
        {
            Render(pos, priority, animation, frame, CurrentAnimationTextureID, CurrentShaderPaletteIndex,
                HorizontalFlipped, VerticalFlipped, AnimColor);
        }

        /// <summary>
        /// Renders the current animation frame at the specified position.
        /// </summary>
        /// <param name="pos">The position to render at.</param>
        /// <param name="priority">Render priority.</param>
        public void Render(Vector2 pos, float priority, Vector2 size)
        {
            Render(pos, priority, CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID,
                CurrentShaderPaletteIndex, HorizontalFlipped, VerticalFlipped, AnimColor, size);
        }

        /// <summary>
        /// Renders an animation frame.
        /// </summary>
        /// <param name="pos">The position to render at.</param>
        /// <param name="priority">Render priority.</param>
        /// <param name="animation">The index of the animation to render.</param>
        /// <param name="frame">The index of the frame in the animation sequence to render.</param>
        /// <param name="horizontalFlip">Flips the animation if true.</param>
        /// <param name="verticalFlip">Flips the animation if true.</param>
        public void Render(Vector2 pos, float priority, int animation, int frame, int animationTexture, int shaderPaletteIndex,
            bool horizontalFlip, bool verticalFlip, Color color, Vector2? size = null)
        {
            // Returns without drawing while hidden or in the off phase of a Visibility blink.
            // Rotation, Scale and OverrideTexture always come from the animator, whatever the
            // overload.
            if (!VisibleAndRendered)
                return;
            if (AnimationData != null)
            {
                AnimationData.Render(pos, animation, frame, animationTexture, shaderPaletteIndex, horizontalFlip,
                    verticalFlip, Rotation, priority, Scale, color, size, OverrideTexture);
            }
            else
            {
                // The -10 offsets are overwritten on the next two statements, so the purple
                // placeholder box has its top-left corner at pos.
                var rect = new Rectangle(-10, -10, 20, 20);
                rect.X = (int)pos.X;
                rect.Y = (int)pos.Y;
                Renderer.Singleton.DrawBox(rect, Color.Purple, 0.0f);
            }
        }

        public bool TryGetCurrentDrawArguments(out Animator2dData.DrawArguments result)
        {
            // Reads AnimationData once into a local, then delegates to the data with the
            // animator's current animation, frame, texture, flips and rotation.
            var data = AnimationData;
            if (data != null)
            {
                return data.TryGetDrawArguments(CurrentAnimationID, CurrentFrameID, CurrentAnimationTextureID, 
                    HorizontalFlipped, VerticalFlipped, Rotation, out result);
            }
            result = default;
            return false;
        }

        public void RenderDebug()
        {}

        public bool HasAnimationByName(string name)
        {
            return TryGetAnimationByName(name, out _);
        }
        /// <summary>
        /// Returns -1 for an unknown name, just like TryGetAnimationByName, but also logs a warning
        /// that includes requesterName.
        /// </summary>
        public int GetAnimationByName(string name, string requesterName = "")
        {
            if (!TryGetAnimationByName(name, out int result))
            {
                string msg = $"Animation named '{name}' does not exist. {requesterName}";
                _log.Warn(msg);
            }
            return result;
        }
        public bool TryGetAnimationByName(string name, out int result)
        {
            // Names are looked up in the data's AnimationIndexesByName dictionary, so the lookup
            // does not scan the animation list.
            if (AnimationData != null && AnimationData.AnimationIndexesByName.TryGetValue(name, out result))
            {
                return true;
            }
            result = -1;
            return false;
        }

        /// <summary>
        /// Maps a point from frame-local space to global space using Position2D, Scale, Rotation
        /// and both flip flags.
        /// </summary>
        public Vector2 TransformPoint(Vector2 point)
        {
            return SyrirenMath.TransformPoint(point, Position2D, Scale, Rotation, HorizontalFlipped, VerticalFlipped);
        }

        /// <summary>
        /// Returns the amount of attack boxes in the current frame.
        /// </summary>
        public int GetAttackBoxCount()
        {
            // Zero when no frame is current.
            var frame = CurrentFrame;
            if (frame == null)
                return 0;

            return frame.AttackBoxes.Count;
        }

        /// <summary>
        /// Returns an attack box in global space.
        /// </summary>
        public Rectangle GetAttackBox(int index, bool global = true)
        {
            // Returns an empty rectangle for an index out of range or when no data is loaded.
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.AttackBoxes.Count)
                {
                    return TransformBox(frame.AttackBoxes[index].Box, global);
                }
            }
            return Rectangle.Empty;
        }

        public Animator2dData.HitBox GetAttackBoxInfo(int index)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.AttackBoxes.Count)
                {
                    return frame.AttackBoxes[index];
                }
            }
            return null;
        }

        public Animator2dData.HitBox GetVulnerabilityBoxInfo(int index)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.VulnerabilityBoxes.Count)
                {
                    return frame.VulnerabilityBoxes[index];
                }
            }
            return null;
        }

        /// <param name="global">If true, will return a global rectangle. Otherwise, will return a rectangle in local coordinates.</param>
        public Rectangle TransformBox(Rectangle rect, bool global = true)
        {
            // With global false the position is replaced by zero, while scale, rotation and flips
            // still apply.
            return SyrirenMath.TransformBox(rect, global ? Position2D : Vector2.Zero, Scale, Rotation,
                HorizontalFlipped, VerticalFlipped);
        }

        /// <summary>
        /// Returns the name of an attack box.
        /// </summary>
        public string GetAttackBoxName(int index)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.AttackBoxes.Count)
                {
                    return frame.AttackBoxes[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Finds an attack box by name and returns it.
        /// </summary>
        /// <returns>True if an attack box by the specified name exists.</returns>
        public bool TryGetAttackBoxByName(string name, out Rectangle result)
        {
            // The result is always in global space; unlike GetAttackBox there is no local option.
            if (AnimationData != null && CurrentFrame.AttackBoxesByName.TryGetValue(name, out var hitbox))
            {
                result = TransformBox(hitbox.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// Returns the largest rectangle spanning all boxes with the specified name found in the requested animation.
        /// </summary>
        public Rectangle GetAttackBoxReach(int animID, string attackBoxName)
        {
            // Boxes are merged in frame-local space, untransformed. For example, boxes (0,0,10,10)
            // on one frame and (20,0,10,10) on another give (0,0,30,10). An empty result stands
            // for "nothing found yet", so the first match is taken as it is.
            Rectangle result = default;
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                // Go through every frame in the animation ...
                for (int i = 0; i < AnimationData.Animations[animID].Frames.Count; ++i)
                {
                    // ... and look for attack boxes of the requested name.
                    foreach (var box in AnimationData.Animations[animID].Frames[i].AttackBoxes)
                    {
                        if (box.Name == attackBoxName)
                        {
                            // Add the respective attack box to our previous query.
                            result = (result.IsEmpty ? box.Box : Rectangle.Union(result, box.Box));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the first frame containing the specified string message inside the requested animation's frames.
        /// </summary>
        /// <returns>Returns the index of the first frame containing the message inside the requested animation. Returns -1 if the message is not present inside the animation or if the animation is invalid. If there are multiple messages with the same name inside the animation, only the first occurrence is returned.</returns>
        public int IndexOfStringMessage(int animID, string message, int startFrameID = 0)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                var animData = AnimationData.Animations[animID];
                // The scan starts at startFrameID and returns the first frame at or after it that
                // carries the message.
                for (int i = startFrameID; i < animData.Frames.Count; ++i)
                {
                    foreach(var mess in animData.Frames[i].Messages)
                    {
                        if(mess is AnimationStringMessage mStr)
                        {
                            if (mStr.Data == message)
                                return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Scans backward; the default start of int.MaxValue is clamped to the last frame, so the
        /// whole animation is searched from its end.
        /// </summary>
        public int LastIndexOfStringMessage(int animID, string message, int startFrameID = int.MaxValue)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                var animData = AnimationData.Animations[animID];
                if (startFrameID > animData.Frames.Count - 1)
                    startFrameID = animData.Frames.Count - 1;
                for (int i = startFrameID; i >= 0; --i)
                {
                    foreach (var mess in animData.Frames[i].Messages)
                    {
                        if (mess is AnimationStringMessage mStr)
                        {
                            if (mStr.Data == message)
                                return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the time in seconds until the specified string message is encountered in the requested animation's frames.
        /// </summary>
        public float GetTimeUntilStringMessage(int animID, string message, int startFrameID = 0)
        {
            // The time returned is from the start of the animation, not from startFrameID, to the
            // start of the frame holding the message. With durations 0.1, 0.2 and 0.3 and the
            // message on frame 2, the result is 0.3. It returns -1 when the message is absent.
            int framesTillFound = IndexOfStringMessage(animID, message, startFrameID);
            if (framesTillFound < 0)
                return -1.0f;
            return GetAnimationDuration(animID, framesTillFound);
        }

        /// <summary>
        /// Same forward scan as IndexOfStringMessage, matching custom messages by their Type.
        /// </summary>
        public int IndexOfCustomMessage(int animID, CustomMessageTypes messageType, int startFrameID = 0)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                var animData = AnimationData.Animations[animID];
                for (int i = startFrameID; i < animData.Frames.Count; ++i)
                {
                    foreach (var mess in animData.Frames[i].Messages)
                    {
                        if (mess is AnimationCustomMessage mMess)
                        {
                            if (mMess.Type == messageType)
                                return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Same backward scan as LastIndexOfStringMessage, matching custom messages by their Type.
        /// </summary>
        public int LastIndexOfCustomMessage(int animID, CustomMessageTypes messageType, int startFrameID = int.MaxValue)
        {
            if (AnimationData != null && animID >= 0 && animID < AnimationData.Animations.Count)
            {
                var animData = AnimationData.Animations[animID];
                if (startFrameID > animData.Frames.Count - 1)
                    startFrameID = animData.Frames.Count - 1;
                for (int i = startFrameID; i >= 0; --i)
                {
                    foreach (var mess in animData.Frames[i].Messages)
                    {
                        if (mess is AnimationCustomMessage mMess)
                        {
                            if (mMess.Type == messageType)
                                return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Time from the animation's start to the frame holding the first matching custom message,
        /// or -1 when none exists.
        /// </summary>
        public float GetTimeUntilCustomMessage(int animID, CustomMessageTypes messageType, int startFrameID = 0)
        {
            int framesTillFound = IndexOfCustomMessage(animID, messageType, startFrameID);
            if (framesTillFound < 0)
                return -1.0f;
            return GetAnimationDuration(animID, framesTillFound);
        }

        /// <summary>
        /// Tells if vulnerability boxes are specified at all in current anim. Useful for when vulnerability boxes use the deprecated version.
        /// </summary>
        public int GetVulnerabilityBoxCount()
        {
            // Unlike the other box queries, this checks the frame and its list for null as well.
            if (AnimationData == null || CurrentFrame == null || CurrentFrame.VulnerabilityBoxes == null)
                return 0;
            return CurrentFrame.VulnerabilityBoxes.Count;
        }

        /// <summary>
        /// Returns a vulnerability box in global space.
        /// </summary>
        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.VulnerabilityBoxes.Count)
                {
                    return TransformBox(frame.VulnerabilityBoxes[index].Box, global);
                }
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Returns the name of a vulnerability box.
        /// </summary>
        public string GetVulnerabilityBoxName(int index)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.VulnerabilityBoxes.Count)
                {
                    return frame.VulnerabilityBoxes[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Finds a vulnerabiltity box by name and returns it.
        /// </summary>
        public bool TryGetVulnerabilityBoxByName(string name, out Rectangle result)
        {
            if (AnimationData != null && CurrentFrame.VulnerabilityBoxesByName.TryGetValue(name, out var hitbox))
            {
                result = TransformBox(hitbox.Box);
                return true;
            }
            result = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// The local named first actually records whether any box has been seen: the first box
        /// starts the union, later boxes widen it. The union is built in local space and
        /// transformed only when global is set. The result is false when the frame has no
        /// vulnerability boxes.
        /// </summary>
        public bool TryGetVulnerabilityBoxesBounds(out Rectangle result, bool global = true)
        {
            result = Rectangle.Empty;
            if (AnimationData != null)
            {
                bool first = false;
                var frame = CurrentFrame;
                foreach (var box in frame.VulnerabilityBoxes)
                {
                    result = first ? Rectangle.Union(result, box.Box) : box.Box;
                    first = true;
                }
                if (first && global)
                    result = TransformBox(result);
                return first;
            }
            return false;
        }

        /// <summary>
        /// Returns the amount of anchor points in the current frame.
        /// </summary>
        public int GetAnchorPointCount()
        {
            if (AnimationData == null)
                return 0;
            return CurrentFrame.AnchorPoints.Count;
        }

        /// <summary>
        /// Returns an anchor point in global space.
        /// </summary>
        public Vector2 GetAnchorPoint(int index, bool global = true)
        {
            // Without data or with an index out of range, the animator's position is returned, or
            // zero in local mode.
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (index >= 0 && index < frame.AnchorPoints.Count)
                {
                    if (global)
                        return TransformPoint(CurrentFrame.AnchorPoints[index].Point);
                    return CurrentFrame.AnchorPoints[index].Point;
                }
            }
            return global ? Position2D : Vector2.Zero;
        }

        /// <summary>
        /// Returns the name of an anchor point.
        /// </summary>
        public string GetAnchorName(int index)
        {
            if (AnimationData != null)
            {
                var frame = CurrentFrame;
                if (frame != null && index >= 0 && index < frame.AnchorPoints.Count)
                {
                    return frame.AnchorPoints[index].Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Finds an anchor point by name and returns it.
        /// </summary>
        public bool TryGetAnchorPointByName(string name, out Vector2 result, bool global = true)
        {
            // Handles a missing current frame by returning false with a zero vector.
            var frame = CurrentFrame;
            if (frame != null && frame.AnchorPointsByName.TryGetValue(name, out var hitbox))
            {
                if (global)
                    result = TransformPoint(hitbox.Point);
                else
                    result = hitbox.Point;
                return true;
            }
            result = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Returns the local, untransformed point from the first frame that defines the anchor. A
        /// zero result cannot tell a missing anchor apart from one placed at the origin.
        /// </summary>
        public Vector2 FindAnimationFirstAnchor(int animID, string anchorName)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return Vector2.Zero;

            if (AnimationData != null)
            {
                for (int i = 0; i < AnimationData.Animations[animID].Frames.Count; ++i)
                {
                    if (AnimationData.Animations[animID].Frames[i].AnchorPointsByName.TryGetValue(anchorName, out var anchor))
                    {
                        return anchor.Point;
                    }
                }
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Sum of all frame durations, or 0 for missing data or an invalid id.
        /// </summary>
        public float GetAnimationDuration(int animID)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return 0.0f;

            float duration = 0.0f;
            for (int i = 0; i < AnimationData.Animations[animID].Frames.Count; ++i)
            {
                duration += AnimationData.Animations[animID].Frames[i].Duration;
            }
            return duration;
        }

        /// <summary>
        /// Sums the frames before lastFrame, excluding lastFrame itself, and caps it at the frame
        /// count. With durations 0.1, 0.2 and 0.3, lastFrame 2 gives 0.3 and lastFrame 10 gives
        /// 0.6.
        /// </summary>
        public float GetAnimationDuration(int animID, int lastFrame)
        {
            if (AnimationData == null || animID < 0 || animID >= AnimationCount)
                return 0.0f;

            float duration = 0.0f;
            var anim = AnimationData.Animations[animID];
            int last = lastFrame < anim.Frames.Count ? lastFrame : anim.Frames.Count;
            for (int i = 0; i < last; ++i)
            {
                duration += AnimationData.Animations[animID].Frames[i].Duration;
            }
            return duration;
        }

        /// <summary>
        /// Note: This method is only intended to be used in conjuction with SetExactTimeInAnimation().
        /// </summary>
        public void GetExactTimeInAnimation(out float timeToCurrentFrame, out int currentFrameID, out float delay)
        {
            timeToCurrentFrame = TimeToCurrentFrame;
            currentFrameID = CurrentFrameID;
            delay = Delay;
        }

        /// <summary>
        /// Note: This method is only intended to be used in conjuction with GetExactTimeInAnimation().
        /// </summary>
        public void SetExactTimeInAnimation(float timeToFrame, int frameID, float delay)
        {
            TimeToCurrentFrame = timeToFrame;
            // A frameID at or past the frame count is clamped to the last frame by the setter, and
            // the check below then marks the animation Finished.
            CurrentFrameID = frameID;
            Delay = delay;
            if (frameID >= CurrentAnimation.Frames.Count)
                Finished = true;
        }

        public void StartShaderEffect()
        {
            // Starts the data's shader effect for the current texture id; it does nothing without
            // data.
            AnimationData?.StartShaderEffect(CurrentAnimationTextureID);
        }

        public void StopShaderEffect()
        {
            AnimationData?.StopShaderEffect();
        }

        /// <summary>
        /// Helper method mostly used for debugging. Dumps most animation-related properties as log messages.
        /// </summary>
        public void LogDump(string prefix)
        {
            // Reads CurrentAnimationName and the frame count, which both cope with missing data.
            _log.Info($"[{prefix}] Ready={Ready} Visible={Visible} Anim={CurrentAnimationName}({CurrentAnimationID}) Frame={CurrentFrameID}/{CurrentAnimationFrameCount} " +
                $"PlaySpeed={PlaySpeed} Paused={Paused} Finished={Finished} Delay={Delay} HFlipped={HorizontalFlipped} VFlipped={VerticalFlipped} Scale={Scale}");
        }

        public Animator2d Clone()
        {
            // The copy is shallow: it shares the same AnimationData, and its event fields point to
            // the same handlers, so the original's subscribers also receive the clone's messages.
            return (Animator2d)MemberwiseClone();
        }

        #endregion

        #region Private fields

        // When we're less close to the next frame than this, advance to the next frame.
        private static readonly float DelayEpsilon = 0.00001f;

        private static NLog.Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Index into the current animation's frame list; the CurrentFrameID setter clamps it,
        /// while Tick and Replay write it directly.
        /// </summary>
        private int _currentFrame;
        private int _currentAnimationID;
        /// <summary>
        /// Texture index passed to rendering; TextureSwap blinking overwrites it during the on
        /// phase.
        /// </summary>
        private int _currentAnimationTexture;
        private int _currentShaderPaletteIndex;

        private float _blinkTimer;
        /// <summary>
        /// The texture and color restored when a blink returns to its off phase or the blink type
        /// changes.
        /// </summary>
        private int _blinkOriginalTexture;
        private Color _blinkOriginalColor = Color.White;

        private BlinkTypes _blinkType;

        private bool _playReversed;

        /// <summary>
        /// True if the current frame has just changed.
        /// </summary>
        private bool _hasJustChangedFramed;

        /// <summary>
        /// Set to true when the animation has looped around once. This gets reset whenever the animation changes.
        /// </summary>
        private bool _loopedOnce;
        /// <summary>
        /// Null when no looping sound has been started by the current animation.
        /// </summary>
        private SoundID _loopingSound;

        /// <summary>
        /// Starts empty so that no load happens until a path is assigned.
        /// </summary>
        private string _animationSetPath = "";
        #endregion

        /// <summary>
        /// Visibility blinking hides the animator during the off phase; the swap types change the
        /// texture or the color instead.
        /// </summary>
        public enum BlinkTypes { None, TextureSwap, ColorSwap, Visibility }

    }
}
