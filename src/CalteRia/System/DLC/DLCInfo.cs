using Steamworks;

namespace CalteRia.DLC
{
    /// <summary>A downloadable content of the Steam store and whether the player owns and has installed it.</summary>
    public class DLCInfo
    {
        public enum States
        {
            Locked,
            NotInstalled,
            Installed
        }

        public DLCInfo(int appID)
        {
            AppID = new AppId_t((uint)appID);
        }

        public AppId_t AppID { get; }
        public States State { get; private set; } = States.Locked;

        /// <summary>Reads ownership and installation from Steam; without Steam it stays locked.</summary>
        public void UpdateState()
        {
            if (!SteamHelper.Initialized || !SteamApps.BIsSubscribedApp(AppID))
                State = States.Locked;
            else
                State = SteamApps.BIsDlcInstalled(AppID) ? States.Installed : States.NotInstalled;
        }

        public bool IsInstalled()
        {
            return State == States.Installed;
        }

        /// <summary>Asks Steam to download an owned content.</summary>
        public void InstallDLC()
        {
            if (SteamHelper.Initialized && State == States.NotInstalled)
                SteamApps.InstallDLC(AppID);
        }
    }
}
