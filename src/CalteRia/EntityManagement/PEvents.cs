using CalteRia.Messaging;

namespace CalteRia.EntityManagement
{
    /// <summary>
    /// The message types that sound events send, as ints for MessageSystem.SendMessage.
    /// </summary>
    public static class PEvents
    {
        public const int SOUND_PLAY = (int)MessageType.SoundPreStart;
        public const int SOUND_STOPPED = (int)MessageType.SoundStopped;
        public const int SOUND_MARKER_HIT = (int)MessageType.SoundMarkerHit;
    }
}
