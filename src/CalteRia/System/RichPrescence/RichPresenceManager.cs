/*
 * Sends a localised status to the platform presence services. A status is accepted only when its
 * loc ID starts with "rp"; it then goes to the Discord manager and, when Steam is initialised and
 * running, to Steam as well. One shared instance is created lazily the first time Singleton is
 * read.
 */
using System;
using NLog;
using CalteRia.Localisation;

namespace CalteRia.RichPrescence
{
    public class RichPresenceManager
    {
        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        static RichPresenceManager _singleton = null;
        public RichPresenceManager()
        {
        }

        public static RichPresenceManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    return _singleton = new RichPresenceManager();
                }

                return _singleton;
            }
        }


        /// <summary>
        /// Set the rich presence status.
        /// </summary>
        public void SetStatus(LocID status)
        {
            _log.Info($"RichPresenceManager.SetStatus({status.ID})");
            // An ID without the prefix is logged and dropped, so neither Discord nor Steam
            // receives it.
            if (!status.ID.StartsWith("rp"))
            {
                _log.Error("RichPresenceManager: attempted to set invalid rich presence status. Must be a loc id starting with 'rp', or it will not be recognized.");
                return;
            }

            DiscordManager.Singleton.SetStatus(status);
            if (SteamHelper.Initialized && Steamworks.SteamAPI.IsSteamRunning())
            {
                // Steam gets the ID with "#" in front under the "steam_display" key, e.g. ID
                // "rpMenu" is sent as "#rpMenu".
                Steamworks.SteamFriends.SetRichPresence("steam_display", "#" + status.ID);
            }
        }
    }
}
