/*
 * Names a network channel by string ID and resolves it lazily to a byte channel number by
 * searching NetworkManager's channel list, caching both the matching list index and the channel.
 * Setting a different ID resets the cached channel to 255.
 */
using CalteRia.Attributes;

namespace CalteRia.Networking
{
    [SyrirenSerializable]
    public class NetworkChannelID : CollectionIDStringIndexed
    {
        private byte _channel = 255;

        public NetworkChannelID() : base() { }

        public NetworkChannelID(string id) : base(id) { }

        public override string ID
        {
            get => base.ID;
            set
            {
                if (base.ID != value)
                {
                    _channel = 255;
                    base.ID = value;
                }
            }
        }

        public byte GetChannel()
        {
            // The search runs only while the index is still -1, the ID is non-empty and the
            // channel list exists; otherwise the cached value is returned, which stays 255 when no
            // entry matched.
            if (!IsEmpty && _index == -1 && NetworkManager.Singleton.NetworkChannels != null)
            {
                for (int i = 0; i < NetworkManager.Singleton.NetworkChannels.Count; i++)
                {
                    var temp = NetworkManager.Singleton.NetworkChannels[i];
                    if (temp.Name == ID)
                    {
                        _index = i;
                        _channel = temp.Channel;
                        break;
                    }
                }
            }
            return _channel;
        }
    }
}
