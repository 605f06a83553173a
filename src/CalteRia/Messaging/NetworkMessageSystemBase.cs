using System;
using System.Collections.Generic;
using CalteRia.Menu.Control;

namespace CalteRia.Messaging
{
    /// <summary>Makes the extra info of a message received over the network from the type byte sent before it.</summary>
    public class NetworkMessageSystemBase
    {
        private static NetworkMessageSystemBase _singleton;
        public static NetworkMessageSystemBase Singleton
        {
            get { return _singleton ?? (_singleton = new NetworkMessageSystemBase()); }
            set { _singleton = value; }
        }

        protected Dictionary<byte, Func<NetworkMessageExtraInfo>> _creators = new Dictionary<byte, Func<NetworkMessageExtraInfo>>
        {
            { (byte)NetworkMessageExtraInfoType.Cheat, () => new CheatMessageExtraInfo() },
        };

        /// <summary>A new extra info of that type, to be read from the packet; null for none or an unknown type.</summary>
        public virtual NetworkMessageExtraInfo CreateExtraInfo(byte extraInfoType)
        {
            return _creators.TryGetValue(extraInfoType, out var create) ? create() : null;
        }
    }

    /// <summary>The message info of the messages about a player (joined, removed, spawned).</summary>
    public class PlayerMessageExtraInfo : MessageExtraInfo
    {
        public Player.PlayerInfo PlayerInfo { get; set; }
    }
}
