/*
 * Pairs one stat name with the aggregation applied to it.
 */
namespace Epic.OnlineServices.Leaderboards
{
	public struct UserScoresQueryStatInfo
	{
		public Utf8String StatName { get; set; }

		public LeaderboardAggregation Aggregation { get; set; }
	}
}
