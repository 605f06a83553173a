/*
 * Holds a raw byte array of controller vibration data.
 */
using SDL2;

namespace CalteRia.System.Input
{
    public struct SwitchVibrationData
    {
        public byte[] Data;
    }
}
