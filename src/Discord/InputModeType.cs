/*
 * Whether voice transmits on detected activity or while a key is held.
 */
namespace Discord
{
    public enum InputModeType
    {
        VoiceActivity = 0,
        PushToTalk = 1,
    }
}
