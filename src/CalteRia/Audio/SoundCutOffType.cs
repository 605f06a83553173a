/*
 * Three cut-off choices for sounds; CutOff is zero, the default value.
 */
namespace CalteRia.Audio
{
    public enum SoundCutOffType
    {
        CutOff,
        NoCutOff,
        MuteUntilChannelFree
    }
}
