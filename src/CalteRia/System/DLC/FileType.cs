/*
 * Data file formats, with None as the last value for no format.
 */
namespace CalteRia.System.DLC
{
    public enum FileType
    {
        Binary,
        Json,
        XNB,
        None
    }
}
