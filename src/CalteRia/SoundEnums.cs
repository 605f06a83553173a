/*
 * Two sound enums: how a sound behaves when cut off, and its looping mode.
 */
namespace CalteRia
{
    public enum SoundCutOffType
    {
        CutOff,
        NoCutOff,
        MuteUntilChannelFree
    }

    public enum SoundLoopType
    {
        NoLoop,
        Loop,
        LoopNoInterrupt
    }
}
