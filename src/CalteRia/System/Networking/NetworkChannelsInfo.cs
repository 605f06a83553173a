/*
 * Resolves a channel name to its byte channel number through
 * NetworkManagerBase.Singleton.NetworkChannels. NetworkChannelInfo pairs a name with a byte.
 * NetworkChannelID looks its ID up lazily on the first GetChannel call, caches the match, and
 * drops that cache whenever the ID changes.
 */
using CalteRia.Data;

namespace CalteRia.System.Networking {
    [SyrirenSerializable]
    public class NetworkChannelID : CollectionID {
        /// <summary>
        /// -1 marks "not yet resolved". While unresolved, or when no name matches, GetChannel
        /// returns byte.MaxValue.
        /// </summary>
        private int _index = -1;
        private byte _channel = byte.MaxValue;

        public NetworkChannelID() {
        }
        
        public NetworkChannelID(string id) : base() {
            ID = id;
        }

        public override string ID {
            get => base.ID;
            set {
                // Only a real change clears the cache, so assigning the same ID again keeps the
                // resolved channel.
                if (base.ID != value) {
                    _index = -1;
                    _channel = byte.MaxValue;
                    base.ID = value;
                }
            }
        }

        public byte GetChannel() {
            // The lookup runs only while unresolved. An unmatched name leaves _index at -1, so the
            // search repeats on later calls, e.g. once the channel list is filled.
            if(!IsEmpty && _index == -1 && NetworkManagerBase.Singleton.NetworkChannels != null) {
                for(int i = 0; i < NetworkManagerBase.Singleton.NetworkChannels.Count; i++) {
                    NetworkChannelInfo channel = NetworkManagerBase.Singleton.NetworkChannels[i];
                    if(channel.Name == ID) {
                        _index = i;
                        _channel = channel.Channel;
                        break;
                    }
                }
            }
            return _channel;
        }
    }

    public class NetworkChannelInfo {
        public string Name { get; set; } = "";
        public byte Channel { get; set; }

        public override string ToString() {
            return $"[{Channel}] {Name}";
        }
    }
}
