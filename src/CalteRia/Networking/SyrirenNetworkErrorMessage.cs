using System.Linq;

namespace CalteRia.Networking
{
    public enum SyrirenNetworkErrorMessage
    {
        /// <summary>
        /// None is zero so an unset message shows nothing; the three CrossSave entries fall between
        /// NoNetwork and AgeRestriction, so inserting here moves every later value.
        /// </summary>
        None,
        NoNetwork,

        /// <summary>
        /// CrossSave request to fetch data from CrossSave has failed
        /// </summary>
        CrossSaveFetchError,

        /// <summary>
        /// CrossSave request to write data to CrossSave has failed
        /// </summary>
        CrossSaveWriteError,

        /// <summary>
        /// CrossSave request to delete data from CrossSave has failed
        /// </summary>
        CrossSaveDeleteError,
        /// <summary>
        /// Platform and account errors follow the CrossSave ones.
        /// </summary>
        AgeRestriction,
        SignedOut,
        SteamNotRunning,
        SteamCloudDisabled,
        XboxNoStorage
    }
}
