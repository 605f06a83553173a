using System.IO;
using CalteRia.Localisation;

namespace CalteRia.Messaging
{
    /// <summary>
    /// The data a message carries beside its type. Subclasses add the fields of one kind of
    /// message.
    /// </summary>
    public class MessageExtraInfo
    {
    }

    /// <summary>
    /// Extra info that can travel in a network message: ExtraInfoType tells the receiver which
    /// class to create before it reads the packet.
    /// </summary>
    public abstract class NetworkMessageExtraInfo : MessageExtraInfo
    {
        public abstract byte ExtraInfoType { get; }

        public abstract void WritePacket(BinaryWriter packetWriter);

        public abstract void ReadPacket(BinaryReader packetReader);
    }

    public class SoundMessageExtraInfo : MessageExtraInfo
    {
        public string SoundName { get; set; }
    }

    public class SoundMarkerHitMessageExtraInfo : MessageExtraInfo
    {
        public string SoundName { get; set; }
        public string MarkerName { get; set; }

        /// <summary>Seconds from the start of the sound to the marker.</summary>
        public float TimeFromStart { get; set; }
    }

    public class PlaySpeechBubbleMessageInfo : MessageExtraInfo
    {
        public string Character { get; set; }
        public LocID DialogText { get; set; }
        public string SoundName { get; set; }
        public float Duration { get; set; }
    }

    /// <summary>Message ids of the engine itself that sit outside MessageType.</summary>
    public enum EngineMessage
    {
        CHEAT = MessageType.Cheat
    }
}
