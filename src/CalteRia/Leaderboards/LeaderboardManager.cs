/*
 * Keeps a list of leaderboards, a display filter and default user and network properties, and a
 * Steam-backed subclass supplies the player name and a machine-based ID. Each Tick first ticks
 * every leaderboard, then starts a refresh on at most one stale leaderboard, and only while none
 * is already refreshing, so queries run one at a time. The Steam subclass also initializes one
 * uninitialized leaderboard per tick once Steam is running. The last manager constructed becomes
 * the static singleton. Init clears the list, so indices returned by Add hold only until the next
 * Init.
 */
using System;
using NLog;
using Steamworks;
using CalteRia.Networking;
using System.Collections.Generic;

namespace CalteRia.Leaderboards
{
    public class LeaderboardManagerBase
    {
        public const int LEADERBOARDMANAGER_NB_RANKS = 10;
        public const int LEADERBOARDMANAGER_NB_RANKS_TO_RETRIEVE = LEADERBOARDMANAGER_NB_RANKS;
        private const float LEADERBOARDMANAGER_MIN_REFRESH_TIME = 45;

        public enum FilterType
        {
            MyScore,
            Overall,
            Friends,
            Count
        }
        
        /// <summary>
        /// Set in the constructor, so the most recently constructed manager wins.
        /// </summary>
        protected static LeaderboardManagerBase singleton;
        public static LeaderboardManagerBase Singleton
        {
            get { return singleton; }
        }
        
        private List<LeaderboardBase> leaderboards = new List<LeaderboardBase>();
        public List<LeaderboardBase> Leaderboards
        {
            get { return leaderboards; }
        }

        private FilterType currentFilter;
        public FilterType CurrentFilter
        {
            get { return currentFilter; }
            // Out-of-range values, including Count itself or a negative cast, fall back to
            // MyScore; for example (FilterType)5 becomes MyScore.
            set
            {
                currentFilter = value;
                if(currentFilter >= FilterType.Count)
                {
                    currentFilter = FilterType.MyScore;
                }
                else if(currentFilter < 0)
                {
                    currentFilter = FilterType.MyScore;
                }
            }
        }
        
        /// <summary>
        /// Base defaults: empty names and ID, not implemented, connection assumed, no error; the
        /// setters discard what they are given.
        /// </summary>
        public virtual string Username
        {
            get { return String.Empty; }
            set { }
        }

        public virtual string DefaultUsername
        {
            get { return String.Empty; }
        }
        
        public virtual string UserUniqueID
        {
            get { return String.Empty; }
        }
        
        public virtual bool LeaderboardImplemented
        {
            get { return false; }
        }
        public virtual bool HasNetworkConnection
        {
            get { return true; }
        }

        public virtual bool HasError
        {
            get { return false; }
            set { }
        }
        public virtual bool CanRefresh
        {
            get { return true; }
        }

        public virtual SyrirenNetworkErrorMessage ErrorMessage
        {
            get { return SyrirenNetworkErrorMessage.None; }
            set { }
        }
        
        public LeaderboardManagerBase()
        {
            singleton = this;
        }

        public virtual void Init()
        {
            leaderboards.Clear();
        }
        public virtual void Uninit()
        {
        }

        /// <summary>
        /// Returns the new entry's index, e.g. the third Add returns 2, which is the ID
        /// Refresh(int) expects.
        /// </summary>
        public virtual int Add(LeaderboardBase newLeaderboard)
        {
            leaderboards.Add(newLeaderboard);
            return leaderboards.Count - 1;
        }
        
        /// <summary>
        /// Queues a MyScore query for every leaderboard regardless of CurrentFilter, while the
        /// single-ID overload uses CurrentFilter.
        /// </summary>
        public virtual void Refresh()
        {
            for(int i = 0; i < leaderboards.Count; ++i)
            {
                leaderboards[i].QueueQuery(new LeaderboardBase.QueryInfo(FilterType.MyScore));
            }
        }

        public virtual void Refresh(int leaderboardID)
        {
            // IDs outside the list are ignored without any query.
            if (leaderboardID < 0 || leaderboardID >= leaderboards.Count)
            {
                return;
            }

            leaderboards[leaderboardID].QueueQuery(new LeaderboardBase.QueryInfo(CurrentFilter));
        }
        
        public void ResetRefreshTime()
        { 
            for(int i = 0; i < leaderboards.Count; ++i)
            {
                leaderboards[i].ResetRefreshTime();
            }
        }

        public virtual void Tick()
        {
            foreach (var leaderboard in Leaderboards)
            {
                leaderboard.Tick();
            }
            
            if (CanRefresh)
            {
                bool isRefreshing = false;
                LeaderboardBase obsoleteLeaderboard = null;

                foreach (var leaderboard in Leaderboards)
                {
                    if (leaderboard.Refreshing)
                    {
                        isRefreshing = true;
                    }
                    else if (obsoleteLeaderboard == null && leaderboard.NeedsRefresh && leaderboard.CanRefresh)
                    {
                        obsoleteLeaderboard = leaderboard;
                    }
                }

                // Any refresh in progress blocks starting another one this tick.
                if (!isRefreshing && obsoleteLeaderboard != null)
                {
                    obsoleteLeaderboard.DoRefresh();
                }
            }
        }
        
        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public String ValidateUsername(string username)
        {
            return username;
        }
    }

    public class LeaderboardManager : LeaderboardManagerBase
    {       
        /// <summary>
        /// Always reports DefaultUsername; assignments are discarded.
        /// </summary>
        public override string Username
        {
            get { return DefaultUsername; }
            set { }
        }

        public override string DefaultUsername
        {
            get
            {
                // Uses the Steam persona name only when the helper is initialized and Steam is
                // running, otherwise the base empty string.
                if (SteamHelper.Initialized && SteamAPI.IsSteamRunning())
                    return SteamFriends.GetPersonaName();
                return base.DefaultUsername;
            }
        }

        public override string UserUniqueID
        {
            get
            {
                // Joins OS user name, machine name, OS version text and processor count with no
                // separators, so the value depends on the account and machine.
                return Environment.UserName + Environment.MachineName + Environment.OSVersion + Environment.ProcessorCount;
            }
        }
        
        public override bool LeaderboardImplemented
        {
            get { return true; }
        }

        public override void Tick()
        {
            base.Tick();    //Still called to let the leaderboards tick

            if (SteamHelper.Initialized && SteamAPI.IsSteamRunning())
            {
                // The foreach casts each entry to Leaderboard, so every registered leaderboard
                // must be of that type.
                foreach (Leaderboard leaderboard in Leaderboards)
                {
                    if (!leaderboard.Initialized)
                    {
                        leaderboard.InitSteam();
                        // Returning after one InitSteam call limits initialization to a single
                        // leaderboard per tick.
                        return;
                    }
                }
            }
        }

        public override int Add(LeaderboardBase i_newLeaderboard)
        {
            // The count taken before adding equals the new entry's index.
            int returnValue = Leaderboards.Count;
            base.Add(i_newLeaderboard);
            return returnValue;
        }
    }
}
