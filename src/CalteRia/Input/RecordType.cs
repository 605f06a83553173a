/*
 * Recording choices: nothing, values only, triggers only, or all of them.
 */
namespace CalteRia.Input
{
    public enum RecordType
    {
        None,
        ValuesOnly,
        TriggersOnly,
        All
    }
}
