/*
 * Holds the audio configuration: master volumes, named playback channels, sound and music entries,
 * and groups of sound IDs. Every list and the global settings get a settable property, and each
 * starts as an empty instance in a new object. Each volume setter clamps into 0 to 100 through
 * SyrirenMath.Clamp. A sound entry lists its playback channels as plain strings, and
 * GetChannelNames collects the names of the Channels entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using CalteRia.Audio;
using Newtonsoft.Json;


namespace CalteRia
{
    [SyrirenSerializable]
    public class SoundSettings
    {
        private GlobalSoundSettings _globalSettings = new GlobalSoundSettings();
        /// <summary>
        /// The setter accepts any value, including null, so the non-null default only holds until
        /// something is assigned.
        /// </summary>
        public GlobalSoundSettings Settings { get { return _globalSettings; } set { _globalSettings = value; } }


        private List<SoundChannel> _channels = new List<SoundChannel>();
        public List<SoundChannel> Channels { get { return _channels; } set { _channels = value; } }

        private List<SoundInfo> _sounds = new List<SoundInfo>();
        private List<SoundInfo> _music = new List<SoundInfo>();

        // Sound groups
        private List<SoundGroupInfo> _soundGroups = new List<SoundGroupInfo>();
        public List<SoundGroupInfo> SoundGroups { get { return _soundGroups; } set { _soundGroups = value; } }

        /// <summary>
        /// Builds a new BindingList on every call, in the order of Channels. Adding to or removing
        /// from the result leaves Channels unchanged, and a channel with a null name adds a null
        /// entry.
        /// </summary>
        public BindingList<string> GetChannelNames()
        {
            BindingList<string> list = new BindingList<string>();
            foreach (var channel in Channels)
                list.Add(channel.Name);

            return list;
        }

        public List<SoundInfo> Sounds
        {
            get { return _sounds; }
            set { _sounds = value; }
        }

        public List<SoundInfo> Music
        {
            get { return _music; }
            set { _music = value; }
        }

        /// <summary>
        /// Compares against Sounds only, not Music, and lowercases both sides, so "Hit.wav" matches
        /// "hit.wav". A null filename, or any entry whose SoundID was set to null, throws
        /// NullReferenceException at ToLower.
        /// </summary>
        public bool AlreadyInSoundList(string filename)
        {
            foreach (SoundInfo info in _sounds)
            {
                if (filename.ToLower() == info.SoundID.ToLower())
                    return true;
            }

            return false;
        }

        // Sound Groups
        public class SoundGroupInfo
        {
            public string ID { get; set; }

            public float Cooldown { get; set; }


            private void notifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Starts as an empty collection, so a new group can be added to without a null check.
            /// </summary>
            public SoundIDCollection SoundList { get; set; } = new SoundIDCollection();
            
            /// <summary>
            /// Defaults to 100. No setter in this class clamps it.
            /// </summary>
            public int ChanceToPlay { get; set; } = 100;
        }

        // Sound channel

         public class SoundChannel
        {
            private string _name = null;
            public string Name 
            { 
                get { return _name; }
                set 
                {
                    _name = value;
                    // Raises PropertyChanged on every assignment, even when the name is unchanged,
                    // and does nothing when no handler is attached.
                    this.notifyPropertyChanged("Name");
                }
            }


            private float _volume = 100;
            /// <summary>
            /// Clamped to 0 to 100, so 150 is stored as 100 and -5 as 0.
            /// </summary>
            public float Volume { get { return _volume; } set { _volume = SyrirenMath.Clamp(value, 0f, 100f); } }

            
            private int _maxSounds = 1;
            /// <summary>
            /// Unlike Volume, this value is stored without any range check.
            /// </summary>
            public int MaxSounds { get { return _maxSounds; } set { _maxSounds = value; } }

            private SFXChannel.PlayRule _playType;
            public SFXChannel.PlayRule PlayType { get { return _playType; } set { _playType = value; } }

            private void notifyPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// All three master volumes start at 100, and their setters clamp into 0 to 100.
        /// </summary>
        public class GlobalSoundSettings
        {
            private float _masterVolume = 100.0f;
            private float _masterMusicVolume = 100.0f;
            private float _masterSoundVolume = 100.0f;

            [Description("Master Volume control (0 to 100)")]
            public float MasterVolume { get { return _masterVolume; } set { _masterVolume = SyrirenMath.Clamp(value, 0.0f, 100.0f); } }

            [Description("Master Music Volume control (0 to 100)")]
            public float MasterMusicVolume { get { return _masterMusicVolume; } set { _masterMusicVolume = SyrirenMath.Clamp(value, 0.0f, 100.0f); } }

            [Description("Master Sound Volume control (0 to 100)")]
            public float MasterSoundVolume { get { return _masterSoundVolume; } set { _masterSoundVolume = SyrirenMath.Clamp(value, 0.0f, 100.0f); } }            
        }

        /// <summary>
        /// Sound Information
        /// </summary>
        public class SoundInfo
        {
            private SoundLoopType _loopType;
            private SoundCutOffType _cutOffType;
            private float _pitchMin;
            private float _pitchMax;
            /// <summary>
            /// Starts as an empty string rather than null, so an entry made with the parameterless
            /// constructor can still go through the ToLower comparison in AlreadyInSoundList.
            /// </summary>
            private string _soundID = "";
            private float _volume = 100;

            private int _poolSize = 1;
            
            private List<string> _channels = new List<string>();
            
            public SoundInfo()
            {
            }

            public SoundInfo( string soundID )
            {
                this.SoundID = soundID;
                // The test is case-sensitive, so "VO_intro" sets IsVO but "vo_intro" does not.
                // IsVO is only derived here, so setting SoundID later, or using the parameterless
                // constructor, leaves it unchanged, and a null soundID throws.
                if (this.SoundID.StartsWith("VO"))
                {
                    this.IsVO = true;
                }
            }

            public string SoundID
            {
                get { return _soundID; }
                set { _soundID = value; }
            }

            public float Volume
            {
                get { return _volume; }
                set { _volume = SyrirenMath.Clamp(value, 0f, 100f); }
            }

            public List<string> PlaybackChannels
            {
                get { return _channels; }
                set { _channels = value; }
            }

            public SoundLoopType LoopType
            {
                get { return _loopType; }
                set { _loopType = value; }
            }


            public int PoolSize
            {
                get { return _poolSize; }
                set
                {
                    _poolSize = value;
                    // Lower bound only: 0 or -3 are stored as 1, and there is no upper limit.
                    if (_poolSize < 1)
                        _poolSize = 1;
                }
            }


            public float Cooldown { get; set; }

            public bool IsVO { get; set; }

            public SoundCutOffType CutOffType { get { return _cutOffType; } set { _cutOffType = value; } }
            
            /// <summary>
            /// Stored exactly as given, with no clamp.
            /// </summary>
            public float PitchMin { get { return _pitchMin; } set { _pitchMin = value;  } }
            public float PitchMax { get { return _pitchMax; } set { _pitchMax = value; } }
        }
    }
}
