/*
 * Wraps one FMOD Studio event. Init creates a single reusable instance, classifies the event as
 * music, loop or voice-over by its path and oneshot flag, and indexes its parameters by name. Play
 * gates starts on cooldown and chance, and Tick counts the cooldown down and stops non-music loops
 * not played again since the last frame change. A static callback turns FMOD stop and
 * timeline-marker notifications into game messages, finding the wrapper through its sound event ID
 * stored as FMOD user data.
 */
using FMOD;
using FMOD.Studio;
using CalteRia.Helper;
using CalteRia.Messaging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CalteRia.Audio
{
    public class SoundEventInstance
    {
        public string Name { get; private set; } = "";

        /// <summary>
        /// The one FMOD instance behind this wrapper; starting it again restarts this same instance
        /// rather than creating another.
        /// </summary>
        EventInstance _instance;
        /// <summary>
        /// Kept in a field so the delegate handed to native FMOD stays referenced and is not
        /// collected while callbacks can still arrive.
        /// </summary>
        EVENT_CALLBACK _eventCallback;
        /// <summary>
        /// _cooldown is the configured length from SetSoundSettings. _cooldownTimer is the
        /// remaining time, reset to _cooldown by OnPlay and lowered by Tick.
        /// </summary>
        float _cooldown;
        float _cooldownTimer = 0;
        /// <summary>
        /// Set by Play and cleared on each frame change in Tick; a loop whose flag is still false
        /// at a frame change gets stopped.
        /// </summary>
        bool _playCalledThisUpdate = false;
        int _soundEventID = -1;

        List<PARAMETER_DESCRIPTION> _parameters = new List<PARAMETER_DESCRIPTION>();
        /// <summary>
        /// Same parameter descriptions keyed by name; a repeated name keeps the later description.
        /// </summary>
        Dictionary<string, PARAMETER_DESCRIPTION> _parametersByName = new Dictionary<string, PARAMETER_DESCRIPTION>();

        /// <summary>
        /// Values below 1 make Play roll a random number before starting.
        /// </summary>
        float _chanceToPlay = 1f;

        public SoundEventInstance(int soundEventID)
        {
            _soundEventID = soundEventID;
        }

        public bool IsMusic { get; private set; }
        public bool IsLoop { get; private set; }

        public bool IsVO { get; private set; }

        const string PLAYPROBABILITY_PARAM = "PlayProbability";

        public EventDescription Description { get; set; }

        public float Volume { get { _instance.getVolume(out var val); return val; } set { _instance.setVolume(value); } }

        /// <summary>
        /// Each state query asks FMOD afresh and reports false when the query itself fails.
        /// </summary>
        public bool IsPlaying { get { var isLoaded = _instance.getPlaybackState(out var state); return isLoaded == RESULT.OK && state == PLAYBACK_STATE.PLAYING; } }
        public bool IsStopping { get { var isLoaded = _instance.getPlaybackState(out var state); return isLoaded == RESULT.OK && state == PLAYBACK_STATE.STOPPING; } }
        public bool IsStopped { get { var isLoaded = _instance.getPlaybackState(out var state); return isLoaded == RESULT.OK && state == PLAYBACK_STATE.STOPPED; } }
        public float Duration { get; private set; }
        public bool OnCooldown
        {
            get { return _cooldownTimer > 0; }
        }

        public float Cooldown
        {
            get { return _cooldownTimer; }
        }

        public bool IsPaused
        {
            get
            {
                _instance.getPaused(out var paused);
                return paused;
            }
            set
            {
                _instance.setPaused(value);
            }
        }

        public bool IsPausedOnStart { get; set; }

        public IEnumerable<string> ParameterNames
        {
            get
            {
                return _parametersByName.Keys;
            }
        }

        public override string ToString()
        {
            return $"SoundEventInstance {{ Name={Name} _soundEventID = {_soundEventID} }}";
        }

        public virtual void Init()
        {
            Description.createInstance(out _instance);
            Description.getPath(out var path);
            Description.isOneshot(out var oneShot);
            // Any event FMOD does not report as oneshot counts as a loop.
            IsLoop = !oneShot;
            // "event:/MUS/Title" becomes "MUS/Title", which starts with "MUS" and so is music. A
            // name starting with "VO" is voice-over but not music.
            Name = path.Replace("event:/", "");
            IsMusic = Name.StartsWith("Music") || Name.StartsWith("MUS");
            IsVO = Name.StartsWith("VO");

            // Only non-music events get the callback, with their ID as user data, so music never
            // produces stop or marker messages.
            if (!IsMusic)
            {
                _eventCallback = new FMOD.Studio.EVENT_CALLBACK(EventCallback);
                _instance.setUserData((IntPtr)_soundEventID);
                _instance.setCallback(_eventCallback, EVENT_CALLBACK_TYPE.STOPPED | EVENT_CALLBACK_TYPE.TIMELINE_MARKER);
            }

            Description.getParameterDescriptionCount(out int parameterCount);

            for (int i = 0; i < parameterCount; i++)
            {
                Description.getParameterDescriptionByIndex(i, out var desc);
                _parameters.Add(desc);
                _parametersByName[(string)desc.name] = desc;
            }

            int length = 0;
            if (Description.getLength(out length) == RESULT.OK)
            {
                // Length comes in milliseconds, so 2500 gives a Duration of 2.5 seconds; if the
                // query fails, Duration stays 0.
                Duration = length / 1000f;
            }
        }

        //Send updated data from parser and sound settings
        public void SetSoundSettings(SoundSettings.SoundInfo sndInfo)
        {
            _chanceToPlay = sndInfo.ChanceToPlay;
            _cooldown = sndInfo.Cooldown;
        }

        public void Tick(float deltaTime, bool frameChanged)
        {
            // The timer may go below zero; OnCooldown simply turns false once it does.
            if (OnCooldown)
            {
                _cooldownTimer -= deltaTime;
            }

            if (frameChanged)
            {
                // A non-music loop keeps playing only while Play is called at least once between
                // frame changes; otherwise it is stopped with fade-out here.
                if (IsLoop && !IsMusic && !_playCalledThisUpdate)
                {
                    if (IsPlaying && !IsStopping)
                    {
                        Stop(true);
                    }
                }

                _playCalledThisUpdate = false;
            }
        }

        public void Play()
        {
            if (OnCooldown)
            {
                return;
            }

            // A roll above the chance skips the play: with 0.3, a roll of 0.5 returns early.
            // Skipped plays neither restart the cooldown nor count as played this update.
            if (_chanceToPlay < 1f && SyrirenMath.GetRandom(0f, 1f) > _chanceToPlay)
            {
                return;
            }

            // A loop already playing is not restarted; Play then only marks it as requested so
            // Tick keeps it alive.
            if (IsLoop && IsPlaying && !IsStopping)
            {

            }
            else
            {
                if (IsPausedOnStart)
                {
                    IsPaused = true;
                }

                // The play message is queued with immediate false before the instance starts.
                MessageSystem.Singleton.SendMessage(null, CalteRia.EntityManagement.PEvents.SOUND_PLAY, new SoundMessageExtraInfo() { SoundName = Name }, immediate: false);
                _instance.start();
                _instance.getPlaybackState(out var state);

                OnPlay();
            }

            _playCalledThisUpdate = true;
        }

        /// <summary>
        /// Virtual hook run after each real start; the base version restarts the cooldown from the
        /// configured value.
        /// </summary>
        protected virtual void OnPlay()
        {
            _cooldownTimer = _cooldown;
        }

        public virtual float GetTimelinePosition()
        {
            _instance.getTimelinePosition(out int pos);
            return pos / 1000f;
        }

        public void ResetParameters()
        {
            foreach (var param in _parameters)
            {
                _instance.setParameterByID(param.id, param.defaultvalue, false);
            }
        }

        /// <summary>
        /// Unknown names report false with value 0; known names read the live value from the
        /// instance.
        /// </summary>
        public bool TryGetParameter(string name, out float value)
        {
            if (_parametersByName.TryGetValue(name, out var parameter))
            {
                _instance.getParameterByID(parameter.id, out value);
                return true;
            }
            value = 0;
            return false;
        }

        public bool TryGetParameterDefault(string name, out float value)
        {
            if (_parametersByName.TryGetValue(name, out var parameter))
            {
                value = parameter.defaultvalue;
                return true;
            }
            value = 0;
            return false;
        }

        public void ResetParameter(string name)
        {
            if (_parametersByName.TryGetValue(name, out var parameter))
            {
                _instance.setParameterByID(parameter.id, parameter.defaultvalue, false);
            }
        }

        public void SetParameter(string name, float value)
        {
            if (_parametersByName.TryGetValue(name, out var parameter))
            {
                _instance.setParameterByID(parameter.id, value, false);
            }
        }

        public void Stop(bool fadeOut)
        {
            _instance.stop(fadeOut ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
        }

        /// <summary>
        /// The instance pointer is rewrapped and its user data read back as the sound event ID,
        /// which is then looked up in the audio manager's FMODSoundEvents. Unreadable user data and
        /// out-of-range IDs are ignored, and OK is returned in every case.
        /// </summary>
        static RESULT EventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            var instance = new EventInstance(instancePtr);
            if (instance.getUserData(out var userData) != RESULT.OK)
            {
                return RESULT.OK;
            }
            var soundEventID = (int)userData;
            var soundEvents = AudioManagerBase.Singleton.FMODSoundEvents;
            var soundEvent = (soundEventID >= 0 && soundEventID < soundEvents.Count) ? soundEvents[soundEventID] : null;

            if (soundEvent == null)
            {
                return RESULT.OK;
            }

            switch (type)
            {
                case EVENT_CALLBACK_TYPE.STOPPED:
                    MessageSystem.Singleton.SendMessage(null, CalteRia.EntityManagement.PEvents.SOUND_STOPPED, new SoundMessageExtraInfo() { SoundName = soundEvent.Name }, immediate: false);
                    break;
                case EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
                    {
                        // Marker data arrives as a pointer to a native struct; its position in
                        // milliseconds becomes seconds from the event start.
                        var props = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_MARKER_PROPERTIES));
                        var markerName = (string)props.name;
                        var time = props.position / 1000f;
                        var messageExtraInfo = new SoundMarkerHitMessageExtraInfo { SoundName = soundEvent.Name, MarkerName = markerName, TimeFromStart = time };
                        MessageSystem.Singleton.SendMessage(null, CalteRia.EntityManagement.PEvents.SOUND_MARKER_HIT, messageExtraInfo, immediate: false);
                        break;
                    }
                default:
                    break;
            }

            return RESULT.OK;
        }
    }

}
