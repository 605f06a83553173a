/*
 * Network, cross-save and platform error codes; None is 0 and stands for no error.
 */
using CalteRia.System.Input;

namespace CalteRia.System.Networking
{
    public enum SyrirenNetworkErrorMessage
    {
        None,
        NoNetwork,
        CrossSaveFetchError,
        CrossSaveWriteError,
        CrossSaveDeleteError,
        AgeRestriction,
        SignedOut,
        SteamNotRunning,
        SteamCloudDisabled,
        XboxNoStorage
    }
}
