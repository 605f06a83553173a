/*
 * Connects the shared leaderboard base class to Play Services through AndroidServices. Refresh
 * starts an asynchronous fetch and raises a refreshing flag. Tick polls every frame and calls
 * ProcessScores once the fetched leaderboard reports ready; otherwise it waits for a score upload
 * to finish. Fetching and posting both use Key plus "_Leaderboard", translated by GPGSLeaderboard.
 * ProcessScores turns fetched rows into HighScoreInfo entries in the base class's per-filter
 * lists, keeps at most ten of them and records the user's row index. The paging methods do
 * nothing.
 */
using System;
using Android.Gms;
using Android.Gms.Games;
using Android.Gms.Games.LeaderBoard;
using Java.Util;
using CalteRia.System.Localisation;
using Syriren.System.Ads;

namespace CalteRia.System.Leaderboards
{
    public class Leaderboard : LeaderboardBase
    {
        /// <summary>
        /// Used twice: as the timeout argument to FetchLeaderboard, and in ProcessScores as the cap
        /// on how many rows are kept.
        /// </summary>
        private const int TIME_BEFORE_TIMEOUT = 10;
        private const string SUFFIX_STAT_NAME = "_Score";
        private const string SUFFIX_LEADERBOARD_NAME = "_Leaderboard";

        private bool _refreshing = false;
        private bool _uploadingScore = false;

        private readonly LocID UNNAMED_PLAYER_LOC_ID = new LocID("mnuUnnamedPlayer");

        /// <summary>
        /// -1 means no score is queued. Tick posts a queued value that is zero or more, but only
        /// when no fetch or upload is pending.
        /// </summary>
        private int _scoreToPost = -1;
        private int _scorePosting = -1;

        /// <summary>
        /// Holds the filter of the fetch in flight, and -1 once ProcessScores has run.
        /// </summary>
        private int _currentFetchType = -1;

        public Leaderboard(LocID name, string key, SortMode sortMode, DisplayType displayType)
        : base(name, key, sortMode, displayType)
        {
        }

        /// <summary>
        /// Stays true until both the base class and this class's own fetch have finished.
        /// </summary>
        public override bool Refreshing => base.Refreshing || _refreshing;

        public override void Tick()
        {
            base.Tick();

            // A pending fetch takes precedence: while it waits to become ready, upload completion
            // and queued posts are not checked in that frame.
            if (_refreshing)
            {
                if (AndroidServices.GlobalLeaderboards.TryGetValue(GPGSLeaderboard.GetAndroidLeaderboardID(Key + SUFFIX_LEADERBOARD_NAME), out AndroidServices.MetaLeaderboard meta) && meta.IsReady)
                {
                    ProcessScores(meta);
                }
            }
            else if (_uploadingScore)
            {
                // When the service reports the post is over, PostingScore is cleared and the
                // outcome is copied into LastPostResult.
                if (AndroidServices.LeaderboardPostOver)
                {
                    PostingScore = false;
                    LastPostResult = AndroidServices.LeaderboardPostSuccess
                        ? PostResult.Success
                        : PostResult.Failed;
                }
            }
            else if (_scoreToPost >= 0)
            {
                int score = _scoreToPost;
                PostScore(score);
            }
        }

        protected override void Refresh(int baseRank, LeaderboardManagerBase.FilterType fetchType)
        {
            base.Refresh(baseRank, fetchType);

            _currentFetchType = (int)fetchType;


            // The User filter differs from the other filters only in the fourth flag passed to
            // FetchLeaderboard.
            if (fetchType == LeaderboardManagerBase.FilterType.User)
            {
                AndroidServices.FetchLeaderboard(GPGSLeaderboard.GetAndroidLeaderboardID(Key + SUFFIX_LEADERBOARD_NAME), TIME_BEFORE_TIMEOUT, false, true, false);
            }
            else
            {
                AndroidServices.FetchLeaderboard(GPGSLeaderboard.GetAndroidLeaderboardID(Key + SUFFIX_LEADERBOARD_NAME), TIME_BEFORE_TIMEOUT, false, false, false);
            }

            _refreshing = true;
        }
 
        public override void PostScore(int score)
        {
            // PostingScore is set before the service call, and _uploadingScore after it, so the
            // next Tick watches LeaderboardPostOver.
            PostingScore = true;
            base.PostScore(score);
            AndroidServices.PostScoreToLeaderboardImmediate(GPGSLeaderboard.GetAndroidLeaderboardID(Key + SUFFIX_LEADERBOARD_NAME), score);
            _uploadingScore = true;
        }

        public override void GetNextPage()
        {
        }

        public override void GetPreviousPage()
        {
        }

        /// <summary>
        /// Example for a Top fetch of 25 rows: nbScores is min(25, 10) = 10, so rows 0 to 9 are
        /// added. An empty or null result adds nothing and leaves LastRefreshs unchanged.
        /// </summary>
        private void ProcessScores(AndroidServices.MetaLeaderboard metaLeaderboard)
        {
            Console.WriteLine("Processing scores " + metaLeaderboard);
            if (metaLeaderboard != null)
            {
                int scoresFetched = metaLeaderboard.Scores.Length;
                int nbScores = Math.Min(scoresFetched, TIME_BEFORE_TIMEOUT);

                Console.WriteLine("ScoresFetched {0}, NbScores {1}", scoresFetched, nbScores);

                string id = AndroidServices.MyGamerID;
                if (nbScores > 0)
                {
                    LeaderBoard.ILeaderboardScore score;

                    // For a User fetch, every row may be read until the player's own row turns up.
                    // FetchedBaseRank starts at the first row's rank minus one.
                    int count = nbScores;
                    if (FetchType == LeaderboardManagerBase.FilterType.User)
                    {
                        score = metaLeaderboard.Scores[0];
                        int baseRank = (int)score.Rank;
                        FetchedBaseRank = baseRank - 1;
                        count = scoresFetched;
                    }

                    for (int i = 0; i < count; i++)
                    {
                        score = metaLeaderboard.Scores[i];
                        Console.WriteLine(metaLeaderboard.Scores[i]);
                        if (score != null)
                        {
                            string name = score.ScoreHolder.DisplayName;
                            string scoreID = score.ScoreHolder.PlayerId;
                            int scoreVal = (int)score.RawScore;
                            if (id == scoreID)
                            {
                                UserPositions[(int)FetchType] = i;
                                // Finding the player cuts the loop back to ten rows. If the player
                                // is at i = 14, the loop stops after that row and 15 entries have
                                // been added.
                                count = nbScores;
                            }
                            HighScoreInfo highScore = new HighScoreInfo(name, scoreVal, (int)score.Rank, "", null);
                            highScores[(int)FetchType].Add(highScore);
                        }
                    }
                    // Dirty fix to make sure first fetch always display NbScores, which isn't guaranteed
                    if (highScores[(int)FetchType].Count > nbScores)
                    {
                        // Continuing the example: startIndex = 15 - 10 = 5. FetchedBaseRank
                        // becomes the rank of Scores[5] minus one, the user's position becomes 14
                        // - 5 = 9, and the first five entries are removed. Scores[startIndex]
                        // matches the first kept entry only if the list held just this fetch's
                        // rows and no null row was skipped.
                        int startIndex = highScores[(int)FetchType].Count - nbScores;
                        score = metaLeaderboard.Scores[startIndex];
                        FetchedBaseRank = (int)score.Rank - 1;
                        UserPositions[(int)FetchType] -= startIndex;
                        for (; startIndex > 0; startIndex--)
                        {
                            highScores[(int)FetchType].RemoveAt(0);
                        }
                    }

                    LastRefreshs[(int)FetchType] = DateTime.Now;
                }
            }
            // Cleared on every path, including a null or empty result, so Tick stops polling.
            _refreshing = false;
            _currentFetchType = -1;
        }
    }
}
