/*
 * Beat properties paired with an event GUID for nested timeline beats.
 */
namespace FMOD.Studio
{
    public struct TIMELINE_NESTED_BEAT_PROPERTIES
    {
        public GUID eventid;
        public TIMELINE_BEAT_PROPERTIES properties; /* [out] Beat properties. */
    }
}
