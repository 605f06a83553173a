/*
 * Wraps one sound effect and a pool of its playback instances, together with the channels it plays
 * on, a per-play cooldown and a fade state. Play starts a stopped instance from the pool and moves
 * it to the front, so the array runs from newest to oldest. It then registers the sound with every
 * channel; when all instances are busy, a forced play stops the oldest and queues a retry. Tick
 * advances this state: it counts down the cooldown, retries a queued play, stops looped sounds
 * that were not played again since the last frame change, and drives fades. Every volume change
 * passes through SetVolumeInternal, which scales by the constructor's volume and, while muted,
 * only records the value for unmuting.
 */
using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using NLog;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Types;
using CalteRia.Utilities;
using System;
using System.IO;

namespace CalteRia.Audio
{
    public class SFX : IDisposable
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        SoundEffect _soundEffect;
        /// <summary>
        /// After each Play, the most recently started instance sits at index 0 and the last index
        /// holds the oldest, which is the one a forced play stops.
        /// </summary>
        SoundEffectInstance[] _soundEffectInstance;

        /// <summary>
        /// Per-sound base volume from the constructor. Every volume given to SetVolumeInternal is
        /// multiplied by it.
        /// </summary>
        private float _playVolume = 1.0f;
        /// <summary>
        /// Final instance volume, already scaled by _playVolume, that unmuting writes back to the
        /// instances.
        /// </summary>
        private float _mutedVolume = 1.0f;
        private SFXChannel[] _channels;
        /// <summary>
        /// Player ID of a forced play waiting for its retry in Tick, or -1 when none is queued.
        /// </summary>
        private int _playerIdRequest = -1;
        private bool _requestPlay;
        /// <summary>
        /// Set by each successful Play and cleared on each frame change. A looped sound still
        /// playing while this is false at a frame change gets stopped.
        /// </summary>
        private bool _keepPlaying;
        private bool _isMuted;

        private SoundCutOffType _cutOffType;
        private SoundLoopType _loopType;

        public DateTime LastPlayed { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Null when the constructor received a zero range, in which case the instances' pitch is
        /// left untouched.
        /// </summary>
        private Range? _pitch;

        /// <summary>
        /// Sets only the ID and cooldown. With no sound or channels, Play only marks the sound as
        /// played, and the other members' _soundEffect checks skip the pool.
        /// </summary>
        public SFX(string soundId, float cooldown)
        {
            SoundID = soundId;
            _cooldown = cooldown;
        }

        /// <summary>
        /// Loads the asset through ContextManager. The sound ID is the file name without folder or
        /// extension, so "sfx/boom.wav" gives "boom".
        /// </summary>
        public SFX( string filename, float volume, int poolSize, SoundLoopType loopType, SFXChannel[] channels, SoundCutOffType cutOffType, Range randomPitch, bool isVO, float cooldown)
            : this(Path.GetFileNameWithoutExtension(filename), cooldown)
        {
            // The pool has poolSize slots for one-shots; looping sounds get a single slot, since
            // other members check _soundEffect, not each slot.
            _soundEffectInstance = new SoundEffectInstance[loopType == SoundLoopType.NoLoop ? poolSize : 1];
            _soundEffect = ContextManager.Singleton.LoadContent<SoundEffect>(filename);
            _playVolume = volume;
            IsVO = isVO;

            int length = loopType == SoundLoopType.NoLoop ? poolSize : 1;

            for (int i=0;i<length;++i)
            {
                // If LoadContent returned null, the slots stay null and Play's null check makes
                // the sound silent.
                if(_soundEffect != null)
                {
                    _soundEffectInstance[i] = _soundEffect.CreateInstance();

                    _soundEffectInstance[i].IsLooped = loopType == SoundLoopType.NoLoop ? false : true;
                }
            }

            _channels = channels;
            _cutOffType = cutOffType;
            _loopType = loopType;

            if (randomPitch != Range.Zero)
                _pitch = randomPitch;

            // Applies _playVolume to every instance, so a volume argument of 0.6 gives an instance
            // volume of 0.6.
            Volume = 1.0f;
        }

        /// <summary>
        /// Builds the sound from raw PCM bytes instead of content. If the SoundEffect constructor
        /// throws, _soundEffect stays null and the object then acts like a sound with no asset.
        /// </summary>
        public SFX(string assetName, byte[] data, float volume, int poolSize, SoundLoopType loopType, SFXChannel[] channels, SoundCutOffType cutOffType, Range randomPitch, bool isVO, float cooldown)
            : this(assetName, cooldown)
        {
            _soundEffectInstance = new SoundEffectInstance[loopType == SoundLoopType.NoLoop ? poolSize : 1];
            try
            {
                _soundEffect = new SoundEffect(data, 48000, AudioChannels.Stereo); // Assume that a sound to be loaded from raw data is stereo
            }
            catch (Exception)
            {
                _soundEffect = null;
            }
            _playVolume = volume;
            IsVO = isVO;

            int length = loopType == SoundLoopType.NoLoop ? poolSize : 1;

            for (int i = 0; i < length; ++i)
            {
                if (_soundEffect != null)
                {
                    _soundEffectInstance[i] = _soundEffect.CreateInstance();

                    _soundEffectInstance[i].IsLooped = loopType == SoundLoopType.NoLoop ? false : true;
                }
            }

            _channels = channels;
            _cutOffType = cutOffType;
            _loopType = loopType;

            // Pitch randomisation is kept only when either bound is non-zero.
            if (randomPitch.Min != 0 || randomPitch.Max != 0)
                _pitch = randomPitch;

            Volume = 1.0f;
        }

        public string SoundID
        {
            get; protected set;
        }

        public bool IsVO { get; private set; }

        public float Volume
        {
            get
            {
                // Reports the actual instance volume, which includes _playVolume, fades and muting
                // (0 while muted). Without a loaded sound it falls back to the base volume.
                if (_soundEffect != null && _soundEffectInstance.Length > 0)
                    return _soundEffectInstance[0].Volume;

                return _playVolume;
            }
            set
            {
                // Ignored in every fade state other than None, including FadedOut, so a running
                // fade is not overridden. FadeIn with a zero duration returns the state to None.
                if (_fadeState == FadeState.None)
                    SetVolumeInternal(value, false);
            }
        }

        /// <summary>
        /// Writes the value to every pool instance unchanged, with no scaling and no mute check.
        /// </summary>
        void SetVolumeDirect(float volume)
        {
            if (_soundEffect != null)
                for (int i = 0; i < _soundEffectInstance.Length; ++i)
                {
                    _soundEffectInstance[i].Volume = volume;
                }
        }

        void SetVolumeInternal(float volume, bool ignoreMuted)
        {
            // While muted, the scaled value is stored for unmuting instead of applied. For
            // example, volume 0.5 with _playVolume 0.8 stores 0.4.
            if(IsMuted && !ignoreMuted)
            {
                _mutedVolume = volume * _playVolume;
                return;
            }

            SetVolumeDirect(volume * _playVolume);
        }

        public bool IsPlaying
        {
            get
            {
                if (_soundEffect != null)
                    for (int i = 0; i < _soundEffectInstance.Length; ++i)
                    {
                        if (_soundEffectInstance[i].State == SoundState.Playing)
                            return true;
                    }

                return false;
            }
        }

        public bool WantsToPlay { get { return _requestPlay; } }

        public bool IsMuted
        {
            get { return _isMuted; }
            // Muting records the current instance volume and sets the instances to 0, and muting
            // again does nothing. Unmuting writes _mutedVolume straight to the instances.
            set
            {
                if (value)
                {
                    if (!_isMuted)
                    {
                        _mutedVolume = Volume;
                        SetVolumeInternal(0, true);
                    }
                }
                else
                {
                    SetVolumeDirect(_mutedVolume);
                }

                _isMuted = value;
            }
        }

        public bool IsLooped
        {
            get
            {
                if (_soundEffect == null)
                    return false;

                // Every instance gets the same IsLooped value in the constructor, so slot 0 stands
                // for the whole pool.
                return _soundEffectInstance[0].IsLooped;
            }
        }

        public float Duration
        {
            get
            {
                if (_soundEffect == null)
                    return 0;

                return (float)_soundEffect.Duration.TotalSeconds;
            }
        }

        #region cooldown
        float _cooldown;
        /// <summary>
        /// Set to _cooldown by MarkAsPlayed and counted down in Tick. It may end below zero, and
        /// any value of zero or less means the sound is not on cooldown.
        /// </summary>
        float _cooldownTimer;

        protected bool OnCooldown
        {
            get
            {
                return _cooldownTimer > 0;
            }
        }
        #endregion

        public SoundLoopType LoopType { get { return _loopType; } }
        public SoundCutOffType CutOff { get { return _cutOffType; } }

        public bool IsPaused
        {
            get
            {
                if (_soundEffect != null)
                    for (int i = 0; i < _soundEffectInstance.Length; ++i)
                    {
                        if (_soundEffectInstance[i].State == SoundState.Paused)
                            return true;
                    }

                return false;
            }
        }

        ~SFX()
        {
            // The finalizer passes false, and the Dispose body releases nothing in that case.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // Channels are told to drop this SFX before the instances are disposed. Setting
            // _soundEffectInstance to null makes a second Dispose do nothing.
            if (disposing && _soundEffectInstance != null)
            {
                foreach (SFXChannel channel in _channels)
                {
                    channel.CleanUpSFX(this);
                }
                
                foreach (SoundEffectInstance inst in _soundEffectInstance)
                {
                    if (inst != null)
                        inst.Dispose();
                }

                _soundEffectInstance = null;

                if (_soundEffect != null)
                {
                    _soundEffect.Dispose();
                    _soundEffect = null;
                }
            }
        }

        public virtual void Tick(float deltaTime)
        {
            // With a cooldown of 0.5 and ticks of 0.25, the timer reads 0.25 after the first tick
            // (still on cooldown) and 0 after the second (free).
            if(_cooldownTimer > 0.0f)
            {
                _cooldownTimer -= deltaTime;
            }

            // Retries a forced play that was queued while the pool was full. The retry is not
            // forced itself, so it waits for a stopped instance. It also waits out the cooldown
            // that the forced call already started.
            if (_requestPlay)
                Play(false, _playerIdRequest);

            // On each frame change, unless looping sounds are being sustained, a looped sound that
            // was not played again since the previous change is stopped. The flag is then reset
            // for the next frame.
            if(ContextManager.Singleton.FrameChanged && !ContextManager.Singleton.SustainCurrentLoopingSounds)
            {
                if (!_keepPlaying && IsPlaying && IsLooped)
                    Stop();

                _keepPlaying = false;
            }

            // Fades advance only while some instance is playing.
            if (IsPlaying)
            {
                switch (_fadeState)
                {
                    case FadeState.FadeIn:
                        {
                            // Volume ramps from 0 up to FinalSoundVolume. With a duration of 2 and
                            // 0.5 seconds elapsed, _fadeTimer is 1.5 and the factor is 1 - 0.75 =
                            // 0.25.
                            _fadeTimer -= deltaTime;
                            if (_fadeTimer < 0.0f)
                            {
                                _fadeTimer = 0.0f;
                                // Reaching zero ends the fade at full volume and returns the state
                                // to None, so the Volume setter works again.
                                _fadeState = FadeState.None;
                            }

                            Utilities.Assert.Throw(_fadeDuration > 0.0f, "Invalid fade duration");
                            SetVolumeInternal(AudioManagerBase.Singleton.FinalSoundVolume * (1.0f - (_fadeTimer / _fadeDuration)), false);

                        }
                        break;
                    case FadeState.FadeOut:
                        {
                            _fadeTimer -= deltaTime;
                            if (_fadeTimer < 0.0f)
                            {
                                _fadeTimer = 0.0f;
                                // FadedOut keeps setting volume 0 on every tick while the sound
                                // plays, until FadeIn changes the state.
                                _fadeState = FadeState.FadedOut;
                            }

                            Utilities.Assert.Throw(_fadeDuration > 0.0f, "Invalid fade duration");
                            SetVolumeInternal(AudioManagerBase.Singleton.FinalSoundVolume * (_fadeTimer / _fadeDuration), false);

                        }
                        break;
                    case FadeState.FadedOut:
                        {
                            SetVolumeInternal(0, false);
                        }
                        break;

                }
            }
        }

        enum FadeState
        {
            None,
            FadeIn,
            FadeOut,
            FadedOut,
        }

        FadeState _fadeState = FadeState.None;
        float _fadeTimer = 0;
        float _fadeDuration = 0;

        /// <summary>
        /// The target is AudioManagerBase.Singleton.FinalSoundVolume, which SetVolumeInternal
        /// scales by _playVolume.
        /// </summary>
        public void FadeIn(float duration)
        {
            // A duration of zero or less applies the target volume at once and ends any fade.
            if(duration > 0)
            {
                _fadeTimer = duration;
                _fadeDuration = duration;
                _fadeState = FadeState.FadeIn;
            }
            else
            {
                _fadeState = FadeState.None;
                SetVolumeInternal(AudioManagerBase.Singleton.FinalSoundVolume, false);
            }
        }

        public void FadeOut(float duration)
        {
            // A duration of zero or less sets volume 0 at once but leaves the current fade state
            // unchanged.
            if (duration > 0)
            {
                _fadeTimer = duration;
                _fadeDuration = duration;
                _fadeState = FadeState.FadeOut;
            }
            else
            {
                SetVolumeInternal(0, false);
            }
        }

        /// <summary>
        /// Every channel must allow the sound, and the first refusal ends the check. An empty
        /// channel array allows play.
        /// </summary>
        bool CanPlay()
        {
            bool canPlay = true;

            foreach (SFXChannel channel in _channels)
            {
                if (!channel.CanAllowSFXToPlay(this))
                {
                    canPlay = false;
                    break;
                }
            }

            return canPlay;
        }

        private void PlayInternal()
        {
            // Playing first clears any mute, which writes _mutedVolume back to the instances.
            if (IsMuted)
                IsMuted = false;

            foreach (SFXChannel channel in _channels)
            {
                channel.PlaySFX(this);
            }

            MarkAsPlayed();
        }

        private void StopInternal()
        {
            if (_channels != null)
                foreach (SFXChannel channel in _channels)
                {
                    channel.StopSFX(this);
                }
        }

        private void MarkAsPlayed()
        {
            _cooldownTimer = _cooldown;
            LastPlayed = DateTime.Now;
        }

        public virtual void Play(bool forcePlay, int playerID)
        {
            // Without a loaded sound, the call still starts the cooldown and sets LastPlayed.
            if(_soundEffect == null)
            {
                MarkAsPlayed();
                return;
            }

            if(OnCooldown)
            {
                return;
            }

            // Every channel's CleanupInactiveUsers runs before CanPlay asks the channels.
            foreach (SFXChannel channel in _channels)
                channel.CleanupInactiveUsers();

            if (CanPlay())
            {
                _keepPlaying = true;

                // Searches from the oldest slot. With [A playing, B stopped, C playing], B is
                // started and the array becomes [B, A, C], keeping index 0 the newest and the last
                // index the oldest.
                for (int i=_soundEffectInstance.Length-1;i >= 0;--i)
                {
                    if (_soundEffectInstance[i].State == SoundState.Stopped)
                    {
                        _soundEffectInstance[i].Play();

                        if (_pitch.HasValue)
                            _soundEffectInstance[i].Pitch = _pitch.Value.GetRandomFloat();

                        if (_soundEffectInstance.Length > 1)
                        {
                            SoundEffectInstance playedInstance = _soundEffectInstance[i];
                            for(int j = i; j > 0; --j)
                            {
                                _soundEffectInstance[j] = _soundEffectInstance[j - 1];
                            }
                            _soundEffectInstance[0] = playedInstance;
                        }

                        // A successful start clears any queued forced play.
                        _requestPlay = false;
                        _playerIdRequest = -1;
                        PlayInternal();
                        return;
                    }
                }

                // When every slot is busy, a forced one-shot stops the oldest instance, queues a
                // retry for Tick with playerID, and registers with the channels at once. Looped
                // sounds are not forced, and neither is a second call while a request is already
                // queued.
                if (forcePlay && !_requestPlay && !IsLooped)
                {
                    _playerIdRequest = playerID;
                    _soundEffectInstance[_soundEffectInstance.Length-1].Stop();
                    _requestPlay = true;
                    PlayInternal();
                }

            }
        }

        public void Stop(bool immediate = false)
        {
            if (_soundEffect != null)
                for (int i = 0; i < _soundEffectInstance.Length; ++i)
                {
                    // Looped instances stop immediately unless the loop type is LoopNoInterrupt.
                    // Other instances stop as authored unless immediate is true.
                    _soundEffectInstance[i].Stop(_soundEffectInstance[i].IsLooped && _loopType != SoundLoopType.LoopNoInterrupt || immediate);
                }
            
            // Also drops any queued forced play and tells each channel to stop this sound.
            _requestPlay = false;
            StopInternal();
        }

        public void Pause()
        {
            // Only playing instances are paused. Paused instances are not Stopped, so Play cannot
            // reuse them while they stay paused.
            if(_soundEffect != null)
            for (int i = 0; i < _soundEffectInstance.Length; ++i)
            {
                if (_soundEffectInstance[i].State == SoundState.Playing)
                    _soundEffectInstance[i].Pause();
            }
        }

        public void Resume()
        {
            // Only paused instances are resumed; stopped slots stay free for Play.
            if(_soundEffect != null)
            for (int i = 0; i < _soundEffectInstance.Length; ++i)
            {
                if (_soundEffectInstance[i].State == SoundState.Paused)
                    _soundEffectInstance[i].Resume();
            }
        }
    }
}
