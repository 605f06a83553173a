/*
 * Steam input type with one member, SteamController, fixed at value thirteen.
 */
namespace CalteRia.Input
{
    public enum SteamInputType
    {
        // Custom
        SteamController = 13,
    }
}
