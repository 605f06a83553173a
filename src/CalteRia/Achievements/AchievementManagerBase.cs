/*
 * Holds the achievement list and moves each save's per-achievement state from Locked to
 * JustUnlocked to Unlocked. Game code and stat messages only mark entries JustUnlocked, through
 * UnlockAchievement, UnlockAchievementAll and UpdateAchievements. A background thread started by
 * Init wakes every 500 ms, optionally re-validates Unlocked entries, and finishes JustUnlocked
 * entries through AlreadyUnlocked or DoUnlock, then calls StoreAchievements if anything new was
 * unlocked. Where both locks are taken, the save system's lock comes before ThreadLock. Epic
 * Online Services callbacks fill a static list of completed IDs that GetAchievementState reads.
 */
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Achievements;
using NLog;
using CalteRia.Data;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.Stats;

namespace CalteRia.Achievements
{
    public class AchievementManagerBase
    {
        static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Typed as the Steam subclass; Singleton creates it lazily on first access.
        /// </summary>
        static AchievementManager _singleton = null;

        /// <summary>
        /// An entry's position in this list is the integer achievement ID used by
        /// UnlockAchievement, DoUnlock and AlreadyUnlocked, while its string ID keys the save's
        /// AchievementLockState.
        /// </summary>
        List<AchievementInfo>  _achievementList = new List<AchievementInfo>();
        System.Threading.Thread _thread;

        object _threadLock = new object();

        /// <summary>
        /// Set by Uninit and read by the background loop, which exits at the end of the pass that
        /// sees it, within about 500 ms.
        /// </summary>
        bool _stop = false;
        static bool _fetchingAchievements = false;

        /// <summary>
        /// Filled by OnQueryPlayerAchievements with the IDs of Epic achievements whose progress is
        /// at least 1.0.
        /// </summary>
        static List<string> _completedAchievements = new List<string>();

        public static AchievementManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new AchievementManager();
                }
                return _singleton;
            }
        }

        public List<AchievementInfo> Achievements { get => _achievementList;  }
        public virtual bool Ready { get => true; }
        public static bool FetchingAchievements { get => _fetchingAchievements; }
        /// <summary>
        /// When false, UnlockAchievement, UnlockAchievementAll and UpdateAchievements return at
        /// once; the background thread still finishes entries that are already JustUnlocked.
        /// </summary>
        public bool CanUnlockAchievements { get; set; } = true;
        public bool CanShowInStartMenu { get => true; }
        public object ThreadLock { get => _threadLock; }

        /// <summary>
        /// The order of Add calls fixes each achievement's integer ID, so it has to stay stable.
        /// </summary>
        public void Add(AchievementInfo ach)
        {
            _achievementList.Add(ach);
        }

        public virtual void ResetAllAchievements() { }

        /// <summary>
        /// Only marks the entry JustUnlocked and sets RequestSave; the background thread performs
        /// the real unlock. It ignores a null or non-local save, an index past the end, and entries
        /// that are not Locked.
        /// </summary>
        public void UnlockAchievement(int achievementID, StatsAchievementsSave save)
        {
            lock (ThreadLock)
            {
                if (CanUnlockAchievements == false)
                {
                    return;
                }

                if (save == null)
                    return;

                if (!save.IsLocal)
                    return;

                // For example, with 10 achievements an ID of 10 returns here, while 9 goes on.
                if (achievementID >= _achievementList.Count)
                    return;

                var ach = _achievementList[achievementID];
                var sta = save.AchievementLockState[ach.ID];
                if (sta == LockState.Locked)
                {
                    save.AchievementLockState[ach.ID] = LockState.JustUnlocked;
                    save.RequestSave = true;
                }                
            }
        }

        public void UnlockAchievementAll(int achivementID)
        {
            if (CanUnlockAchievements == false)
            {
                return;
            }

            // With more than one save slot the unlock goes to every local UserSave; otherwise it
            // goes to every local PlayerSave. Each save is passed to UnlockAchievement as a
            // StatsAchievementsSave.
            if (EngineSettings.Singleton.SaveSlots > 1)
            {
                
                var saves = SaveSystemBase.Singleton.GetSavesOfType<UserSave>(true);
                foreach (var c in saves)
                {
                    if (!c.IsLocal)
                        continue;

                    UnlockAchievement(achivementID, c);
                }
            }
            else
            {
                var saves = SaveSystemBase.Singleton.GetSavesOfType<PlayerSave>(true);

                foreach (var c in saves)
                {
                    if (!c.IsLocal)
                        continue;

                    UnlockAchievement(achivementID, c);
                }
            }
        }

        /// <summary>
        /// Must run after all achievements are added. The saves first prepare their lock-state
        /// tables, then each achievement's Init runs, and only then does the background thread
        /// start reading them.
        /// </summary>
        public virtual void Init()
        {
            lock (SaveSystemBase.Singleton.ThreadLock)
            {
                var saves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>();

                foreach (var c in saves)
                {
                    c.InitAchievements();            
                }
            }

            foreach (var a in Achievements)
            {
                a.Init();
            }

            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(BackgroundUpdate));            
            // As a background thread, it does not keep the process alive on exit.
            _thread.IsBackground = true;
            _thread.Name = "Achievement Thread";
            
            _thread.Start();
        }

        public void Uninit()
        {
            _stop = true;
        }

        public void Tick(float deltaTime)
        {

        }

        /// <summary>
        /// Reached from CheckUnlocks with both locks held. It marks the entry Unlocked and requests
        /// a UserSave write; subclasses call this base first and then report to their platform.
        /// </summary>
        protected virtual void DoUnlock(StatsAchievementsSave save, int achievementID)
        {
            if (save.IsLocal)
            {
                DoEpicUnlock(achievementID);

                var ach = _achievementList[achievementID];
                save.AchievementLockState[ach.ID] = LockState.Unlocked;
                SaveSystemBase.Singleton.RequestSave(typeof(UserSave));
            }
        }

        void DoEpicUnlock(int achievementID)
        {
        }

        /// <summary>
        /// Only message type 19 triggers a re-check, and only of StatAchievementInfo achievements
        /// and their subclasses.
        /// </summary>
        public void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            if (messageType == 19)
            {
                UpdateAchievements(typeof(StatAchievementInfo));
            }
        }

        public void Render()
        {

        }

        /// <summary>
        /// Checks each achievement of the given type or a subtype against each used, local save
        /// whose entry is still Locked. A passing DoCheck marks the entry JustUnlocked, stores that
        /// save's stats and flags the save for writing. For example, a stat achievement needing 10
        /// with a stat at 12 becomes JustUnlocked here, and the background thread completes it.
        /// </summary>
        public void UpdateAchievements(Type achievementType)
        {
            lock (SaveSystemBase.Singleton.ThreadLock)
            {
                lock (ThreadLock)
                {
                    if (CanUnlockAchievements == false)
                    {
                        return;
                    }

                    var statsSaves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true);

                    foreach (var ach in Achievements)
                    {
                        if (achievementType.IsAssignableFrom(ach.GetType()))
                        {
                            foreach (var s in statsSaves)
                            {
                                bool anySave = false;
                                // DoCheck is evaluated last, so it runs only for entries that are
                                // still locked in a used, local save.
                                if (s.Used && s.IsLocal && s.AchievementLockState[ach.ID] == LockState.Locked && ach.DoCheck(s))
                                {
                                    s.AchievementLockState[ach.ID] = LockState.JustUnlocked;
                                    anySave = true;
                                    
                                }
                                if (anySave)
                                {
                                    StatsManagerBase.Singleton.Store(s);
                                    s.RequestSave = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base test reads only the save state; subclasses can narrow it, as the Steam manager
        /// does.
        /// </summary>
        protected virtual bool AlreadyUnlocked(StatsAchievementsSave save, int achievementID)
        {
            bool unlocked = false;

            lock (ThreadLock)
            {
                var ach = Achievements[achievementID];
                unlocked = save.AchievementLockState[ach.ID] == LockState.Unlocked;
            }

            return unlocked;
        }

        protected virtual void StoreAchievements()
        {
        }

        /// <summary>
        /// For each JustUnlocked entry of a local save: if AlreadyUnlocked confirms it, the entry
        /// is only set to Unlocked and saved. Otherwise DoUnlock runs and the method returns true,
        /// which makes BackgroundUpdate call StoreAchievements. A non-local save returns false
        /// untouched.
        /// </summary>
        private bool CheckUnlocks(StatsAchievementsSave save)
        {
            bool anyUnlocked = false;

            if (save.IsLocal)
            {
                for (int a = 0; a < _achievementList.Count; a++)
                {
                    var ach = _achievementList[a];

                    if (save.AchievementLockState[ach.ID] == LockState.JustUnlocked)
                    {
                        if (AlreadyUnlocked(save, a))
                        {
                            save.AchievementLockState[ach.ID] = LockState.Unlocked;
                            SaveSystemBase.Singleton.RequestSave(typeof(UserSave));
                        }
                        else
                        {
                            DoUnlock(save, a);
                            anyUnlocked = true;
                        }
                    }
                }
            }

            return anyUnlocked;
        }

        private void BackgroundUpdate()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Other);
            bool firstRun = true;

            while (_stop == false)
            {
                // The sleep comes first, so the first pass runs about 500 ms after Init, and every
                // pass is skipped until Ready is true.
                System.Threading.Thread.Sleep(500);
                if (Ready)
                {
                    if (firstRun)
                    {                        
                        firstRun = false;
                    }

                    lock (SaveSystemBase.Singleton.ThreadLock)
                    {
                        lock (ThreadLock)
                        {
                            var statsSaves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true);

                            bool anyUnlocked = false;

                            for (int s = statsSaves.Count - 1; s >= 0; s--)
                            {
                                var stats = statsSaves[s];

                                if (stats.StatsAndAchievementEnabled && stats.Used && stats.AchievementLockState != null)
                                {

                                    // When a save asks for validation, each Unlocked entry that
                                    // AlreadyUnlocked no longer confirms is reset to JustUnlocked,
                                    // so CheckUnlocks below sends it again. For the Steam
                                    // subclass, that means an entry Steam does not report. The
                                    // flag is cleared after one pass.
                                    if (stats.ValidateAchievements)
                                    {
                                        for (int a = 0; a < stats.AchievementLockState.Count; a++)
                                        {
                                            var ach = Achievements[a];

                                            if (stats.AchievementLockState[ach.ID] == LockState.Unlocked)
                                            {
                                                if (!AlreadyUnlocked(stats, a))
                                                {
                                                    stats.AchievementLockState[ach.ID] = LockState.JustUnlocked;
                                                }
                                            }
                                        }

                                        stats.ValidateAchievements = false;
                                    }

                                    if (CheckUnlocks(stats))
                                    {
                                        anyUnlocked = true;
                                    }
                                }
                            }

                            // StoreAchievements runs at most once per pass, however many saves or
                            // entries were unlocked.
                            if (anyUnlocked)
                            {
                                StoreAchievements();
                            }
                        }
                    }
                }
            }
        }

        public void FetchAchievements()
        {
            if (_fetchingAchievements)
            {
                return;
            }            
        }

        public static void UnlockAchievement (string achievementId)
        {
        }

        /// <summary>
        /// Clears the cached list first, so after a failure it stays empty. It then copies each
        /// player achievement by index and keeps the IDs with Progress at least 1.0; for example,
        /// 0.5 is left out and 1.0 is kept. _fetchingAchievements is reset on success and on
        /// failure.
        /// </summary>
        static void OnQueryPlayerAchievements(Epic.OnlineServices.Achievements.OnQueryPlayerAchievementsCompleteCallbackInfo data)
        {
            _completedAchievements.Clear();
            if (data.ResultCode == Epic.OnlineServices.Result.Success)
            {
                Epic.OnlineServices.Achievements.AchievementsInterface achievementsInterface = EpicHelper.Interface.GetAchievementsInterface();

                Epic.OnlineServices.Achievements.GetPlayerAchievementCountOptions countOptions = new Epic.OnlineServices.Achievements.GetPlayerAchievementCountOptions();
                countOptions.UserId = EpicHelper.LocalUserId;

                uint achievementCount = achievementsInterface.GetPlayerAchievementCount(ref countOptions);

                for (uint a = 0; a < achievementCount; a++)
                {
                    Epic.OnlineServices.Achievements.CopyPlayerAchievementByIndexOptions copyOptions = new Epic.OnlineServices.Achievements.CopyPlayerAchievementByIndexOptions();
                    copyOptions.LocalUserId = EpicHelper.LocalUserId;
                    copyOptions.TargetUserId = EpicHelper.LocalUserId;
                    copyOptions.AchievementIndex = a;

                    var achievement = default(Epic.OnlineServices.Achievements.PlayerAchievement?);

                    var result = achievementsInterface.CopyPlayerAchievementByIndex(ref copyOptions, out achievement);

                    if (result == Epic.OnlineServices.Result.Success)
                    {
                        if (achievement.HasValue)
                        {
                            if (achievement.Value.Progress >= 1.0)
                            {
                                _completedAchievements.Add(achievement.Value.AchievementId);
                            }
                        }
                    }
                }
            }
            else
            {
                _log.Error("Failed to fetch Epic Achievements " + data.ResultCode.ToString());
            }

            _fetchingAchievements = false;
        }

        /// <summary>
        /// Returns false when not logged in to Epic or while a fetch is running, so false can mean
        /// either not completed or not known yet.
        /// </summary>
        public static bool GetAchievementState(string achievementId)
        {
            if (EpicHelper.IsLoggedIn == false)
                return false;

            if (_fetchingAchievements)
                return false;

            return _completedAchievements.Contains(achievementId);
        }
        /// <summary>
        /// Only failures are logged; a success has no further effect here.
        /// </summary>
        static void OnUnlockAchievementCallback(Epic.OnlineServices.Achievements.OnUnlockAchievementsCompleteCallbackInfo data)
        {
            if (data.ResultCode != Epic.OnlineServices.Result.Success)
            {
                _log.Error("Failed to unlock achievement " + data.ResultCode.ToString());
            }
        }
    }
}
