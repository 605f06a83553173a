/*
 * Steam-backed achievement manager that adds Steam calls to the base state machine: a stats
 * request at start-up, callbacks for stored results, and pushes on unlock, store and reset. The
 * base background thread still decides when an entry is unlocked. This class changes that decision
 * by making AlreadyUnlocked true only when the save and Steam agree. DoUnlock mirrors each local
 * unlock to Steam, and StoreAchievements then commits the changes with StoreStats.
 */
using CalteRia.Save;
using CalteRia.Stats;
using Steamworks;
namespace CalteRia.Achievements
{
    public class AchievementManager : AchievementManagerBase
    {
        protected Callback<UserStatsStored_t> _userStatsStoredCallBack;
        protected Callback<UserAchievementStored_t> _userAchievementsStoredCallBack;

        /// <summary>
        /// Ready also waits on the stats manager, so the base background loop skips every pass
        /// until stats are ready as well.
        /// </summary>
        public override bool Ready => base.Ready && StatsManagerBase.Singleton.Ready;

        public override void Init()
        {
            base.Init();

            // The callback objects are held in fields, so they stay referenced for as long as the
            // manager lives.
            _userStatsStoredCallBack = Callback<UserStatsStored_t>.Create(OnStatsStored);
            _userAchievementsStoredCallBack = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

            // The stats request is sent only when Steam is initialised and running; otherwise
            // AlreadyUnlocked falls back to the save state alone.
            if (SteamHelper.Initialized && SteamAPI.IsSteamRunning())
            {
                SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
            }
        }

        protected override bool AlreadyUnlocked(StatsAchievementsSave save, int achievementID)
        {
            var alreadyUnlocked = base.AlreadyUnlocked(save, achievementID);

            // CheckUnlocks already holds ThreadLock when it calls this; a C# lock is re-entrant on
            // the same thread, so the nested lock does not deadlock.
            lock (AchievementManagerBase.Singleton.ThreadLock)
            {
                if (SteamHelper.Initialized && SteamAPI.IsSteamRunning())
                {
                    SteamUserStats.GetAchievement(Achievements[achievementID].ID, out var steamAchUnlocked);
                    // With Steam available, the result is true only if both Steam and the save
                    // report the entry unlocked. An unlock recorded only in the save returns
                    // false, so CheckUnlocks runs DoUnlock and sends it to Steam again.
                    return steamAchUnlocked && alreadyUnlocked;
                }
                else
                {
                    // Without Steam, the save check is repeated, so the result equals the base
                    // result.
                    return (save.AchievementLockState[Achievements[achievementID].ID] == LockState.Unlocked) && alreadyUnlocked;
                }
            }
        }

        protected override void DoUnlock(StatsAchievementsSave save, int achievementID)
        {
            base.DoUnlock(save, achievementID);

            if (save.IsLocal)
            {
                SteamUserStats.SetAchievement(Achievements[achievementID].ID);
            }
        }

        public override void ResetAllAchievements()
        {
            base.ResetAllAchievements();

            // Steam stats and achievements are cleared first. Then each stats save is reset and
            // the stats manager is re-initialised, so the values held in memory match the cleared
            // state.
            SteamUserStats.ResetAllStats(true);

            foreach (var save in SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true))
            {
                save.ResetStats();
            }

            StatsManagerBase.Singleton.Init();
        }

        public void ShowSystemMenu()
        {
            SteamFriends.ActivateGameOverlay("Achievements");
        }

        protected override void StoreAchievements()
        {
            base.StoreAchievements();

            SteamUserStats.StoreStats();
        }

        void OnStatsStored(UserStatsStored_t storedStatsResult)
        {
            var appId = SteamUtils.GetAppID().m_AppId;
            var gameId = storedStatsResult.m_nGameID;
        }

        void OnAchievementStored(UserAchievementStored_t achievementStoredResult)
        {
            var appId = SteamUtils.GetAppID().m_AppId;
            var gameId = achievementStoredResult.m_nGameID;
        }
    }
}
