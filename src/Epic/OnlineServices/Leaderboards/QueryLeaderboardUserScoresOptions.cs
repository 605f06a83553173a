/*
 * Options for a user-scores query: users, stats to aggregate, optional start and end times, and
 * the local user.
 */
namespace Epic.OnlineServices.Leaderboards
{
	public struct QueryLeaderboardUserScoresOptions
	{
		public ProductUserId[] UserIds { get; set; }

		/// <summary>
		/// Each entry pairs a stat name with its aggregation.
		/// </summary>
		public UserScoresQueryStatInfo[] StatInfo { get; set; }

		public System.Nullable<System.DateTimeOffset> StartTime { get; set; }

		public System.Nullable<System.DateTimeOffset> EndTime { get; set; }

		public ProductUserId LocalUserId { get; set; }
	}
}
