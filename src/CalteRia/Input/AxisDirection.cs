/*
 * Sign of an axis, with Positive as zero and Negative as one.
 */
namespace CalteRia.Input
{
    public enum AxisDirection
    {
        Positive,
        Negative
    }
}
