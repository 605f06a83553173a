/*
 * Controller family bit flags, one bit each, so several can be combined.
 */
namespace CalteRia.Input
{
    public enum SteamInputControllerFlag
    {
        PS = 0x0001,
        Xbox = 0x0002,
        DInput = 0x0004,
        Switch = 0x0008,
    }
}
