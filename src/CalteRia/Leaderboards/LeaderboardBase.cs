/*
 * Caches one leaderboard's score pages, one list for each filter index from 0 to 2, along with a
 * queue of pending queries. Callers add a QueryInfo with QueueQuery, and each call to DoRefresh
 * dequeues one of them into the virtual Refresh. The base Refresh only resets that filter's cached
 * state, so subclasses override it to fetch results. Paging, posting and ticking do nothing here
 * and are also meant to be overridden. The ghost-file helpers use FetchType and Selection together
 * to pick either a row's item or PersonalUGCItem.
 */
using CalteRia.Localisation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.UGC;
using System.Runtime.CompilerServices;

namespace CalteRia.Leaderboards
{
    /// <summary>
    /// Every per-filter array and list here is indexed by (int)FilterType and sized 3, so filter
    /// values must fall between 0 and 2.
    /// </summary>
    public class LeaderboardBase
    {

        public enum SortMode
        {
            None = 0,
            Ascending = 1,
            Descending = 2,
        }
        public enum PostResult
        {
            Success,
            FailedToPost,
            FailedLogin,
        }

        public enum DisplayType
        {
            None,
            Numeric,
            TimeSeconds,
            TimeMilliseconds,
            TimeMinutes,
        }

        public enum UGCStates
        {
            None,
            NetWorking,
            ResultOK,
            ResultFail       
        }

        public struct HighScoreInfo
        {
            /// <summary>
            /// When the manager singleton exists, the name is first passed through
            /// ValidateUsername. escapedName then doubles every pipe, so "a|b" is stored as "a||b".
            /// </summary>
            public HighScoreInfo(string name, int value, int rank = -1, string ugcItemID = "", object image = null)
            {
                //Ensure the username doesn't exceed the server limitation.
                name = LeaderboardManagerBase.Singleton != null ? LeaderboardManagerBase.Singleton.ValidateUsername(name) : name;

                this.name = name;
                escapedName = name.Replace("|", "||");
                this.value = value;
                this.rank = rank; this.ugcItemID = ugcItemID;
                this.image = image;
            }
            public string name;
            public string escapedName;
            public int value;
            public int rank;
            public string ugcItemID;
            public object image;
        }

        public struct QueryInfo
        {
            public QueryInfo(LeaderboardManagerBase.FilterType filter) : this()
            {
                BaseRank = 0;
                Filter = filter;
            }
            public QueryInfo(int baseRank, LeaderboardManagerBase.FilterType filter) : this()
            {
                BaseRank = baseRank;
                Filter = filter;
            }
            public int BaseRank { get; private set; }
            public LeaderboardManagerBase.FilterType Filter { get; private set; }

            /// <summary>
            /// Two queries are equal when both BaseRank and Filter match. Queue.Contains in
            /// QueueQuery relies on this to drop duplicates.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is QueryInfo)
                {
                    QueryInfo info = (QueryInfo)obj;
                    return (this.BaseRank == info.BaseRank && this.Filter == info.Filter);
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Equal queries always give equal hashes, which keeps this consistent with Equals.
                return BaseRank.GetHashCode() ^ Filter.GetHashCode();
            }
        }

        public const string GHOST_FILENAME = "recording.dat";
        private LocID _name;
        protected SortMode _sortMode = SortMode.Ascending;
        protected DisplayType _displayType = DisplayType.Numeric;
        protected List<List<HighScoreInfo>> highScores = new List<List<HighScoreInfo>>();
        protected Queue<QueryInfo> queryQueue = new Queue<QueryInfo>();
        /// <summary>
        /// Each filter's entry starts at DateTime.MinValue, and ResetRefreshTime puts it back to
        /// that value.
        /// </summary>
        protected DateTime[] lastRefreshs = new DateTime[3];
        private int fetchedBaseRank = 0;
        /// <summary>
        /// Each entry starts at -1, and Refresh sets the entry for its filter back to -1.
        /// </summary>
        private int[] userPositions = new int[3];
        private LeaderboardManagerBase.FilterType fetchType;
        public UGCItem PersonalUGCItem;

        public LeaderboardBase(LocID name, string key, SortMode sortMode, DisplayType displayType) {
            this.Key = key;
            this._name = name;
            this._sortMode = sortMode;
            this._displayType = displayType;

            for ( int i = 0; i < 3; i++)
            {
                highScores.Add(new List<HighScoreInfo>());
                userPositions[i] = -1;
                lastRefreshs[i] = DateTime.MinValue;
            }

            // These are default values only; the public setters let callers change them.
            MinRange = -5;
            MaxRange = 6;
        }
        /// <summary>
        /// The server's Key value for this leaderboard
        /// </summary>
        public string Key { get; protected set; }

        public virtual bool Refreshing { get { return false; } }

        public bool NeedsRefresh { get { return queryQueue.Count > 0; } }

        public virtual bool CanAutoRefresh(LeaderboardManagerBase.FilterType filterType) { return true; }

        /// <summary>
        /// Whether there are previous pages available to query around the current page
        /// </summary>
        public virtual bool HasPreviousPage
        {
            get
            {
                // FetchedBaseRank is clamped to 0 or more, so this becomes true only after a page
                // starting above rank 0 has been recorded.
                return FetchedBaseRank > 0;
            }
        }
        /// <summary>
        /// Whether there are more pages available to query after the current page
        /// </summary>
        public virtual bool HasNextPage { get { return false; } }

        /// <summary>
        /// The default of -1 matters: GetUGCItemForSelection treats -1 as a request for
        /// PersonalUGCItem.
        /// </summary>
        private int _selection = -1;
        public int Selection { get => _selection; set => _selection = value; }
        public virtual UGCStates UGCStateFlag { get; protected set; }
        public string GhostType { get; set; } = string.Empty;
        public string Name { get { return _name.GetString(); } }
        public List<List<HighScoreInfo>> HighScores { get { return highScores; } }
        public DateTime[] LastRefreshs { get { return lastRefreshs; } }
        public int[] UserPositions { get { return userPositions; } }

        public int FetchedBaseRank
        {
            get { return fetchedBaseRank; }
            // Negative values are stored as 0, so setting -5 leaves FetchedBaseRank at 0.
            protected set
            {
                fetchedBaseRank = value;
                if (fetchedBaseRank < 0)
                    fetchedBaseRank = 0;
            }
        }
        /// <summary>
        /// The result of the last call to PostScore()
        /// </summary>
        public PostResult LastPostResult { get; protected set; }

        /// <summary>
        /// Whether there is a pending call to PostScore()
        /// </summary>
        public bool PostingScore { get; protected set; }


        public LeaderboardManagerBase.FilterType FetchType { get => fetchType; protected set => fetchType = value; }

        public DisplayType Display { get => _displayType; }

        public int MinRange { get; set; }

        public int MaxRange { get; set; }
        public virtual bool CanRefresh { get => true; }

        /// <summary>
        /// Runs at most one queued query per call. NeedsRefresh stays true while more queries are
        /// waiting.
        /// </summary>
        public void DoRefresh()
        {
            if (queryQueue.Count > 0)
            {
                QueryInfo info = queryQueue.Dequeue();
                Refresh(info.BaseRank, info.Filter);
            }
        }

        /// <summary>
        /// Empties the cached list and user position for this filter, then records the base rank
        /// and filter of the new request.
        /// </summary>
        protected virtual void Refresh(int baseRank, LeaderboardManagerBase.FilterType fetchType)
        {
            highScores[(int)fetchType].Clear();

            userPositions[(int)fetchType] = -1;
            this.FetchedBaseRank = baseRank;
            this.FetchType = fetchType;
        }
        /// <summary>
        /// Adding a query equal to one that is already waiting does nothing. For example, a second
        /// (0, filter) query is ignored while the first is still queued.
        /// </summary>
        public void QueueQuery(QueryInfo queryInfo)
        {
            if (!queryQueue.Contains(queryInfo))
                queryQueue.Enqueue(queryInfo);
        }

        public virtual void GetNextPage()
        {

        }
        public virtual void GetPreviousPage()
        {

        }

        public virtual void PostScore(int score)
        {

        }
        public virtual void Tick()
        {

        }

        public void ResetRefreshTime()
        {
            for (int i = 0; i < LastRefreshs.Length; i++)
            {
                LastRefreshs[i] = DateTime.MinValue;
            }
        }
        public virtual bool PostScoreUGCFile(int score, string filename, byte[] data)
        {
            return false;
        }
        /// <summary>
        /// If FetchType or Selection falls outside the cached rows and Selection is exactly -1,
        /// this returns PersonalUGCItem when it is set. Any other out-of-range selection gives
        /// null.
        /// </summary>
        private UGCItem GetUGCItemForSelection()
        {
            int type = (int)FetchType;
            int index = Selection;
            if (type < 0 || type >= 3 || index < 0 || index >= highScores[type].Count)
            {
                if (index == -1 && PersonalUGCItem != null)
                {
                    return PersonalUGCItem;
                }
                return null;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the item's install folder joined with GHOST_FILENAME. It returns an empty string
        /// when there is no item or the item has no install path.
        /// </summary>
        public virtual string GetUGCFileName()
        {
            UGCItem item = GetUGCItemForSelection();
            if (item != null && !string.IsNullOrEmpty(item.InstallPath))
            {
                return Path.Combine(item.InstallPath, GHOST_FILENAME);
            }
            return "";
        }
        /// <summary>
        /// Returns the bytes of the item's first file, or null when there is no item, the item has
        /// no files, or its first file holds no data.
        /// </summary>
        public virtual byte[] GetUGCFileData()
        {
            UGCItem item = GetUGCItemForSelection();
            if (item != null && item.Files.Count > 0 && item.Files[0].File != null)
            {
                return item.Files[0].File;
            }

            return null;
        }
        /// <summary>
        /// Returns true straight away if file data is already available. If the selection is out of
        /// range, it asks UGCManager to fetch personal content tagged with GhostType and Name.
        /// Otherwise it passes the selected row's item ID to DownloadUGCByID.
        /// </summary>
        public virtual bool DownloadUGCFile()
        {
            int type = (int)FetchType;
            int index = Selection;

            if (GetUGCFileData() != null)
                return true;

            if (type < 0 || type >= 3 || index < 0 || index >= highScores[type].Count)
            {
                UGCManager.Singleton.FetchUGC(new List<string> { GhostType, Name}, UGCManager.FetchType.Personal);
                return true;
            }
            else
            {
                HighScoreInfo info = highScores[type][index];
                return DownloadUGCByID(info.ugcItemID);
            } 
        }
        /// <summary>
        /// The base version fails only on a null or empty ID and succeeds otherwise.
        /// </summary>
        protected virtual bool DownloadUGCByID(string ugcItemID)
        {
            if (string.IsNullOrEmpty(ugcItemID))
                return false;
            return true;
        }
        /// <summary>
        /// Returns the escaped name of the selected row in the current filter's list, or an empty
        /// string when the selection is out of range.
        /// </summary>
        public virtual string GetLeaderboardPlayerInfo()
        {
            int type = (int)FetchType;
            int index = Selection;
            if (index < 0 || index >= highScores[type].Count)
                return string.Empty;
            else
            {
                HighScoreInfo info = highScores[type][index];
                return info.escapedName;
            }
        }
    }
}
