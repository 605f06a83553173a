/*
 * Drives one Steam leaderboard through asynchronous call results. InitSteam finds or creates the
 * board by Key and stores its handle, and no refresh happens until that succeeds. Refresh requests
 * entries for a filter, and OnScoresDownloaded turns them into at most ten HighScoreInfo rows in
 * that filter's highScores list. PostScore keeps the highest unconfirmed score in _scoreToPost,
 * and Tick resends it when no upload or refresh is running. Posting with a file chains a remote
 * storage write, the score upload, a file share and attaching the file to the entry, reporting the
 * outcome through UGCStateFlag.
 */
using System;
using System.IO;
using NLog;
using CalteRia.Localisation;
using Steamworks;
using Debug = System.Diagnostics.Debug;

namespace CalteRia.Leaderboards
{
	public class Leaderboard : LeaderboardBase
	{
		/// <summary>
		/// Created anew on each InitSteam call; the other call results are bound once in the
		/// constructor and reused through Set.
		/// </summary>
		CallResult<LeaderboardFindResult_t> _leaderboardFindResult = null;
		CallResult<LeaderboardScoresDownloaded_t> _callResultDownloadScore = null;
        CallResult<LeaderboardScoreUploaded_t> _callResultUploadedScore = null;
        CallResult<RemoteStorageFileShareResult_t> _callResultFileShare = null;
        CallResult<LeaderboardUGCSet_t> _callResultAttachLeaderboardUGC = null;
        CallResult<RemoteStorageDownloadUGCResult_t> _callResultDownloadUGC = null;

        /// <summary>
        /// Busy flags, each set when its request is sent and cleared in the matching callback. The
        /// first four stop a second request of the same kind, and _refreshing holds back Tick's
        /// score resend.
        /// </summary>
        bool _sharingFile = false;
        bool _downloadingUGC = false;
        bool _findingLeaderboard = false;
        bool _uploadingScore = false;
        bool _refreshing = false;
        bool hasNextPage = false;
        bool _initialized = false;
        LeaderboardBase.UGCStates _ugcStateFlag = LeaderboardBase.UGCStates.None;

        string _filenameShare = string.Empty;

        /// <summary>
        /// Highest score not yet confirmed by an upload callback, or -1 when none is pending.
        /// </summary>
        int _scoreToPost = -1;
        SteamLeaderboard_t _steamLeaderboard;

        private static Logger _log = LogManager.GetCurrentClassLogger();
        public Leaderboard(LocID name, string key, SortMode sortMode, DisplayType displayType)
			: base(name, key, sortMode, displayType)
		{
            _callResultDownloadScore = CallResult<LeaderboardScoresDownloaded_t>.Create(OnScoresDownloaded);
            _callResultUploadedScore = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);
            _callResultFileShare = CallResult<RemoteStorageFileShareResult_t>.Create(OnUGCFileShare);
            _callResultAttachLeaderboardUGC = CallResult<LeaderboardUGCSet_t>.Create(OnAttachLeaderboardUGC);
            _callResultDownloadUGC = CallResult<RemoteStorageDownloadUGCResult_t>.Create(OnUGCDownloaded);

        }

        public bool Initialized
        {
            get { return _initialized; }
        }
        public override bool Refreshing
        {
            get { return _refreshing; }
        }

        public override bool HasNextPage
        {
            get { return hasNextPage; }
        }

        public override LeaderboardBase.UGCStates UGCStateFlag
        {
            get { return _ugcStateFlag; }
            protected set { _ugcStateFlag = value; }
        }
        public override void Tick()
        {
            base.Tick();

            // Example: PostScore(120) during an upload of 100 only raises _scoreToPost to 120. The
            // callback for 100 leaves it pending because 100 < 120, and the next Tick posts 120.
            if (_initialized && !_refreshing && !_uploadingScore)
            {
                if (_scoreToPost >= 0)
                {
                    PostScore(_scoreToPost);
                }

            }
        }

        private ELeaderboardSortMethod GetSteamSortMode()
        {
            switch (_sortMode)
            {
                case SortMode.Ascending: return ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
                case SortMode.Descending: return ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
                default: return ELeaderboardSortMethod.k_ELeaderboardSortMethodNone;
            }
        }

        private ELeaderboardDisplayType GetDisplayType()
        {
            switch (_displayType)
            {
                case DisplayType.Numeric: return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
                case DisplayType.TimeMilliseconds: return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds;
                case DisplayType.TimeSeconds: return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds;
                default: return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNone;
            }
        }

        public void InitSteam()
        {
            // At most one find request runs at a time. A board that does not exist yet is created
            // with the mapped sort and display settings.
            if (!_findingLeaderboard)
            {
                _findingLeaderboard = true;
                SteamAPICall_t leaderBoardCallReturn = SteamUserStats.FindOrCreateLeaderboard(Key, GetSteamSortMode(), GetDisplayType());
                _leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboard);
                _leaderboardFindResult.Set(leaderBoardCallReturn, null);
            }
        }

        private void OnFindLeaderboard(LeaderboardFindResult_t leaderboardFindResult, bool bIOFailure)
        {
            // On an IO failure or a board that was not found, _initialized stays false and only
            // the busy flag is cleared, so InitSteam can be called again.
            if (!bIOFailure && leaderboardFindResult.m_bLeaderboardFound>0)
            {
                _steamLeaderboard = leaderboardFindResult.m_hSteamLeaderboard;
                _initialized = true;
            }

            _findingLeaderboard = false;
        }


        /// <summary>
        /// This would be for the whole leaderboard
        /// </summary>
        protected override void Refresh(int baseRank, LeaderboardManagerBase.FilterType fetchType)
        {
            if (!_initialized)
            {
                return;
            }

            base.Refresh(baseRank, fetchType);

            // For the global request the range runs from baseRank to baseRank + 11. For example,
            // baseRank 20 asks for ranks 20 to 31, more than the ten rows kept, so a count above
            // ten can set HasNextPage.
            int from = baseRank;
            int to = baseRank + 10 + 1;

            ELeaderboardDataRequest requestType = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
            switch (fetchType)
            {
                case LeaderboardManagerBase.FilterType.Overall:
                    {
                        // The around-user request takes MinRange and MaxRange as its range and
                        // ignores baseRank.
                        requestType = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
                        from = MinRange;
                        to = MaxRange;
                        break;
                    }
                case LeaderboardManagerBase.FilterType.Friends:
                    {
                        requestType = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
                        break;
                    }
            }
            SteamAPICall_t leaderBoardCallReturn = SteamUserStats.DownloadLeaderboardEntries(_steamLeaderboard, requestType, from, to);

            _callResultDownloadScore.Set(leaderBoardCallReturn);

            // OnScoresDownloaded clears this, even after an IO failure.
            _refreshing = true;
        }

        /// <summary>
        /// Always returns null, so each HighScoreInfo gets a null avatar.
        /// </summary>
        private System.Object GetSmallFriendAvatar(CSteamID steamIDUser)
        {
            return null;
        }

        /// <summary>
        /// Fires when all scores are downloaded.
        /// </summary>
        /// <param name="scoreDownloadResult"></param>
        /// <param name="bIOFailure"></param>
        private void OnScoresDownloaded(LeaderboardScoresDownloaded_t scoreDownloadResult, bool bIOFailure)
        {
            if (!bIOFailure)
            {
                LeaderboardManagerBase.FilterType fetchType = FetchType;

                // -1 means the current user is not among the kept rows.
                UserPositions[(int)fetchType] = -1;
                CSteamID currentPlayer = SteamUser.GetSteamID();
                SteamAPICall_t steamAPICall_t = scoreDownloadResult.m_hSteamLeaderboardEntries;

                int entryCount = scoreDownloadResult.m_cEntryCount;
                int itemsToDownload = Math.Min(entryCount, 10);
                if (itemsToDownload > 0)
                {
                    LeaderboardEntry_t leaderboardEntry;
                    int countToLoopThrough = itemsToDownload;

                    // For the around-user view, the first entry's global rank minus one becomes
                    // the zero-based FetchedBaseRank. The loop may then cover every downloaded
                    // entry, so the user's row can be found beyond the first ten.
                    if(fetchType == LeaderboardManagerBase.FilterType.Overall)
                    {
                        SteamUserStats.GetDownloadedLeaderboardEntry(steamAPICall_t, 0, out leaderboardEntry, null, 0);
                        int baseRank = leaderboardEntry.m_nGlobalRank;
                        FetchedBaseRank = baseRank - 1;
                        countToLoopThrough = entryCount;
                    }

                    for (int i = 0; i < countToLoopThrough; i++)
                    {
                        SteamUserStats.GetDownloadedLeaderboardEntry(steamAPICall_t, i, out leaderboardEntry, null, 0);

                        string playerName = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);
                        // Once the user is found, the loop limit drops back to ten; if the user
                        // sits at index ten or later, the loop ends right after adding that row.
                        if (currentPlayer == leaderboardEntry.m_steamIDUser)
                        {
                            UserPositions[(int)fetchType] = i;
                            countToLoopThrough = itemsToDownload;
                        }

                        System.Object buffer = GetSmallFriendAvatar(leaderboardEntry.m_steamIDUser);
                        HighScoreInfo highScoreInfo = new HighScoreInfo(
                        playerName,
                        leaderboardEntry.m_nScore,
                        leaderboardEntry.m_nGlobalRank,
                        (leaderboardEntry.m_hUGC != UGCHandle_t.Invalid) ? leaderboardEntry.m_hUGC.ToString() : "", 
                        buffer);

                        highScores[(int)fetchType].Add(highScoreInfo);
                    }
                    // Trims from the front so the list ends with the user's row. Example starting
                    // from an empty list: 21 entries with the user at index 14 add 15 rows, 5 are
                    // removed, the user moves to position 9, and FetchedBaseRank becomes entry 5's
                    // global rank minus one.
                    if (highScores[(int)fetchType].Count > itemsToDownload)
                    {
                        int itemsToRemove = highScores[(int)fetchType].Count - itemsToDownload;
                        SteamUserStats.GetDownloadedLeaderboardEntry(steamAPICall_t, itemsToRemove, out leaderboardEntry, null, 0);
                        FetchedBaseRank = leaderboardEntry.m_nGlobalRank - 1;
                        UserPositions[(int)fetchType] -= itemsToRemove;
                        for (; itemsToRemove > 0; --itemsToRemove)
                        {
                            highScores[(int)fetchType].RemoveAt(0);
                        }
                    }

                    LastRefreshs[(int)fetchType] = DateTime.Now;
                }

                // Set from the raw entry count for any filter; after an IO failure the previous
                // value is kept.
                hasNextPage = entryCount > 10 ? true : false;
            }

            _refreshing = false;
        }

        /// <summary>
        /// Uploads with keep-best, so Steam keeps the entry's higher score. A call made while an
        /// upload runs only raises _scoreToPost, and Tick resends it after the callback.
        /// </summary>
        public override void PostScore(int score)
        {
            base.PostScore(score);

            _log.Info("score={0} _scoreToPost={1}", score, _scoreToPost);

            if (score > _scoreToPost)
            {
                _scoreToPost = score;
            }

            if (_uploadingScore == false)
            {
                _log.Info("Success: _uploadingScore");
                // Without Steam initialised no upload flag is set and the score just stays
                // pending.
                if (SteamHelper.Initialized)
                {
                    _uploadingScore = true;
                    SteamAPICall_t pScoreCallResult = SteamUserStats.UploadLeaderboardScore(_steamLeaderboard,
                        ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
                    _callResultUploadedScore.Set(pScoreCallResult);
                }
            }
            else
            {
                _log.Warn("Failure: _uploadingScore");
            }
        }

        /// <summary>
        /// Returns true once the data is written to Steam remote storage under name and PostScore
        /// has been called; sharing and attaching follow from OnScoreUploaded. Returns false for
        /// empty data or name, while a share is in progress, or when the write fails.
        /// </summary>
        public override bool PostScoreUGCFile(int score, string name, byte[] data)
        {
            if (data == null || data.Length == 0 || name == string.Empty)
            {
                _log.Warn("Failure: data null={0}  data.Length={1} name={2}", data == null, data == null ? "NULL" : data.Length.ToString(), name);
                return false;
            }

            // UGCStateFlag tells us if we are not in the middle of setting up a share
            if (UGCStateFlag == UGCStates.NetWorking)
            {
                _log.Warn("Failure: UGCStateFlag={0}", UGCStateFlag);
                return false;
            }

            if (!SteamRemoteStorage.FileWrite(name, data, data.Length))
            {
                _log.Warn("Failure: SteamRemoteStorage.FileWrite");
                return false;
            }
            _filenameShare = name;
            UGCStateFlag = UGCStates.NetWorking;

            // post updated score
            PostScore(score);

            return true;
        }

        private void OnScoreUploaded(LeaderboardScoreUploaded_t scoreUploaded, bool bIOFailure)
        {
            _log.Info("bIOFailure={0} Success={1} Score={2} _filenameShare={3}", bIOFailure, scoreUploaded.m_bSuccess == 1, scoreUploaded.m_nScore, _filenameShare);

            if (!bIOFailure && scoreUploaded.m_bSuccess == 1)
            {
                // An upload of a lower score than the pending one leaves it pending for Tick to
                // resend.
                if (scoreUploaded.m_nScore >= _scoreToPost)
                {
                    // we did our post, wait for next one
                    _scoreToPost = -1;
                }

                // share the UGC
                if (_filenameShare != string.Empty)
                {
                    UGCFileShare(_filenameShare);
                    _filenameShare = string.Empty;
                }
                else
                {
                    _log.Info("No file to share _filenameShare=" + _filenameShare);
                }
            }
            else
            {
                // A failed upload keeps _scoreToPost, so Tick retries it, and it reports
                // ResultFail even when no file was queued.
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
            }

            _uploadingScore = false;
        }


        /// <summary>
        /// Share UGC a file to steam.
        /// </summary>
        private void UGCFileShare(string filename)
        {
            // A second share is not queued but reported as ResultFail.
            if (_sharingFile == false)
            {
                _sharingFile = true;
                SteamAPICall_t shareUGCCallReturn = SteamRemoteStorage.FileShare(filename);
                _callResultFileShare.Set(shareUGCCallReturn);
            }
            else
            {
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
            }
        }

        private void OnUGCFileShare(RemoteStorageFileShareResult_t result, bool bIOFailure)
        {
            if (!bIOFailure && result.m_eResult == EResult.k_EResultOK)
            {
                // Attaches the shared file's handle to the current user's entry on this board;
                // OnAttachLeaderboardUGC then sets the final state.
                SteamAPICall_t setLeaderboardCallHandle = SteamUserStats.AttachLeaderboardUGC(_steamLeaderboard, result.m_hFile);
                _callResultAttachLeaderboardUGC.Set(setLeaderboardCallHandle);
            }
            else
            {
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
            }

            _sharingFile = false;
        }

        private void OnAttachLeaderboardUGC(LeaderboardUGCSet_t ugcSet, bool bIOFailure)
        {
            if (!bIOFailure && ugcSet.m_eResult == EResult.k_EResultOK)
            {
                UGCStateFlag = UGCStates.ResultOK;
            }
            else
            {
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
            }
        }

        #region NextPrevPage

        /// <summary>
        /// Moves the window ten ranks down from FetchedBaseRank, so 0 leads to a request starting
        /// at 10. Both branches make the same call with the current filter, and for the around-user
        /// filter Refresh ignores the rank.
        /// </summary>
        public override void GetNextPage()
        {
            base.GetNextPage();

            if (FetchType == LeaderboardManagerBase.FilterType.Friends)
            {
                Refresh(FetchedBaseRank + 10, LeaderboardManagerBase.FilterType.Friends);
            }
            else
            {
                Refresh(FetchedBaseRank + 10, FetchType);
            }
        }

        /// <summary>
        /// Moves the window ten ranks up. FetchedBaseRank 5 gives a base of -5, which is passed to
        /// Refresh as is.
        /// </summary>
        public override void GetPreviousPage()
        {
            base.GetPreviousPage();

            if (FetchType == LeaderboardManagerBase.FilterType.Friends)
            {
                Refresh(FetchedBaseRank - 10, LeaderboardManagerBase.FilterType.Friends);
            }
            else
            {
                Refresh(FetchedBaseRank - 10, FetchType);
            }

        }



        #endregion

        /// <summary>
        /// The handle string becomes the file name in a share folder under the current directory,
        /// so ID 42 maps to the current directory's share/42.
        /// </summary>
        private string GetUGCFilenameByID(string ugcItemID)
        {
            if (string.IsNullOrEmpty(ugcItemID))
            {
                return string.Empty;
            }
            return Path.Combine(Environment.CurrentDirectory, "share", ugcItemID);
        }
     
        public override string GetUGCFileName()
        {
            int currentFetchTypeIndex = (int)FetchType;
            int currentSelection = Selection;
            // The filter index must select one of three lists and the selection must be a valid
            // row; otherwise the base result is returned.
            if (currentFetchTypeIndex >= 0 && currentFetchTypeIndex < 3 &&
                currentSelection >= 0 && currentSelection < highScores[currentFetchTypeIndex].Count)
            {
                HighScoreInfo hiscore = highScores[currentFetchTypeIndex][currentSelection];
                return GetUGCFilenameByID(hiscore.ugcItemID);
            }

            return base.GetUGCFileName();
        }

        protected override bool DownloadUGCByID(string ugcItemID)
        {
            if (string.IsNullOrEmpty(ugcItemID))
            {
                return false;
            }

            // Only one download runs at a time; a request made during a download reports
            // ResultFail and returns false.
            if (_downloadingUGC == false)
            {
                _downloadingUGC = true;
                // Downloads to the same path GetUGCFileName reports for a row holding this ID.
                SteamAPICall_t downloadUGCCallReturn = SteamRemoteStorage.UGCDownloadToLocation(new UGCHandle_t(Convert.ToUInt64(ugcItemID)), GetUGCFilenameByID(ugcItemID), 0);
                _callResultDownloadUGC.Set(downloadUGCCallReturn);
                return true;
            }
            else
            {
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
                return false;
            }
        }

        private void OnUGCDownloaded(RemoteStorageDownloadUGCResult_t result, bool bIOFailure)
        {
            if (!bIOFailure && result.m_eResult == EResult.k_EResultOK)
            {
                UGCStateFlag = UGCStates.ResultOK;
            }
            else
            {
                UGCStateFlag = UGCStates.ResultFail;
                _log.Warn("UGCStates.ResultFail");
            }

            // Cleared on success and failure alike, so a later download can start.
            _downloadingUGC = false;
        }
    }
}
