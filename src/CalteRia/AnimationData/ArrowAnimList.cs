/*
 * Names the two arrow animations, Moretext and Select, as enum values.
 */
namespace CalteRia.AnimationData
{
    public enum ArrowAnimList
    {
        Moretext,
        Select
    }
}
