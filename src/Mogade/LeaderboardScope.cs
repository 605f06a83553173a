namespace Mogade
{
    /// <summary>
    /// Defines a range of scopes for a leaderboard.
    /// </summary>
    public enum LeaderboardScope
    {
        /// <summary>
        /// Specifies that the daily scope of the leaderboard should be used.
        /// </summary>
        Daily       = 1,

        /// <summary>
        /// Specifies that the weekly scope of the leaderboard should be used.
        /// </summary>
        Weekly      = 2,

        /// <summary>
        /// Specifies that the overall scope of the leaderboard should be used.
        /// </summary>
        Overall     = 3,

        /// <summary>
        /// Specifies that the yesterday scope of the leaderboard should be used.
        /// </summary>
        Yesterday   = 4
    }
}
