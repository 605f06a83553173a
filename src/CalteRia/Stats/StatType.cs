/*
 * Two stat value kinds, integer and floating-point, numbered zero and one.
 */
namespace CalteRia.Stats
{
    public enum StatType
    {
        Int,
        Float
    }
}
