/*
 * Options for a leaderboard-definitions query. Both times are nullable, so either can be left
 * unset.
 */
namespace Epic.OnlineServices.Leaderboards
{
	public struct QueryLeaderboardDefinitionsOptions
	{
		public System.Nullable<System.DateTimeOffset> StartTime { get; set; }

		public System.Nullable<System.DateTimeOffset> EndTime { get; set; }

		public ProductUserId LocalUserId { get; set; }
	}
}
