/*
 * Holds serializable audio configuration: named channels with a volume, a sound limit and a play
 * rule, and a list of sound entries. Each entry names a sound ID, refers to its playback channels
 * by name, and carries a play chance and a cooldown. GetChannelNames copies the channel names into
 * a bindable list, and AlreadyInSoundList checks whether an ID is already listed.
 */
using CalteRia.Utilities;
using CalteRia.Context;
using CalteRia.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Audio
{
    [SyrirenSerializable]
    public class SoundSettings
    {
        /// <summary>
        /// A named channel setting. Only a change to Name raises PropertyChanged, so bindings see
        /// renames but not edits to volume, limit or play rule.
        /// </summary>
        public class SoundChannel
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    notifyPropertyChanged("Name");
                }
            }

            private float _volume = 100.0f;
            /// <summary>
            /// Every value set goes through Helper.SyrirenMath.Clamp with bounds 0 and 100, and the
            /// default is 100.
            /// </summary>
            public float Volume { get { return _volume;  } set {  _volume = Helper.SyrirenMath.Clamp(value, 0.0f, 100.0f);  } }

            private int _maxSounds = 1;
            /// <summary>
            /// Defaults to 1, and the value set is not checked.
            /// </summary>
            public int MaxSounds { get { return _maxSounds; } set { _maxSounds = value;  } }

            private SFXChannel.PlayRule _playType;
            public SFXChannel.PlayRule PlayType { get { return _playType;  } set { _playType = value;  } }

            private void notifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private List<SoundChannel> _channels = new List<SoundChannel>();
        public List<SoundChannel> Channels { get { return _channels; } set { _channels = value;  } }

        /// <summary>
        /// Builds a new list in Channels order on each call, so edits to the returned list do not
        /// change the channels.
        /// </summary>
        public BindingList<string> GetChannelNames()
        {
            BindingList<string> names = new BindingList<string>();

            foreach (var channel in Channels)
            {
                names.Add(channel.Name);
            }

            return names;
        }

		/// <summary>
		/// One sound entry. PlaybackChannels refers to channels by name string rather than holding
		/// SoundChannel objects.
		/// </summary>
		public class SoundInfo
		{
			public SoundInfo()
			{

			}

			public SoundInfo(string soundID)
			{
				SoundID = soundID;
			}

			private string _soundID = "";
			public string SoundID
			{
				get { return _soundID; }
				set
				{
					_soundID = value;
				}
			}

			private List<string> _channels = new List<string>();
			public List<string> PlaybackChannels
			{
				get { return _channels; }
				set { _channels = value; }
			}

            /// <summary>
            /// ChanceToPlay defaults to 1 and Cooldown to 0, and neither value is range-checked.
            /// </summary>
            public float ChanceToPlay { get; set; } = 1.0f;
            public float Cooldown { get; set; }
        }

		private List<SoundInfo> _sounds = new List<SoundInfo>();
		public List<SoundInfo> Sounds { get { return _sounds; } set { _sounds = value; } }

        /// <summary>
        /// Compares both sides in lower case, so "Boom" matches an entry "boom". An empty Sounds
        /// list gives false.
        /// </summary>
        public bool AlreadyInSoundList(string filename)
        {
            foreach (SoundInfo info in _sounds)
            {
                if (filename.ToLower() == info.SoundID.ToLower())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
