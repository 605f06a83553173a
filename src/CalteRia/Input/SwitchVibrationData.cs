/*
 * Struct wrapping a byte array of vibration data; a default instance holds null Data.
 */
namespace CalteRia.Input
{
    public struct SwitchVibrationData
    {
        public byte[] Data;
    }
}
