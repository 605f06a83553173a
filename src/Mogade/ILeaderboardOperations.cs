/*
 * Declares the contracts for a client of a leaderboard and achievement service. The contracts
 * cover the calls themselves, fluent setup of the endpoint and network check, the values that
 * setup yields, and the per-request credentials. Every call returns nothing and delivers its
 * result to a callback wrapped in Response.
 */
using System;
using System.Collections.Generic;

namespace Mogade
{
    /// <summary>
    /// Score, rank and achievement calls take a leaderboard or achievement id together with a user
    /// name and unique identifier.
    /// </summary>
    public interface IDriver
    {
        string ApiVersion { get; }

        void SaveScore(string leaderboardId, Score score, string uniqueIdentifier, Action<Response<SavedScore>> callback);

        void GetLeaderboard(string leaderboardId, LeaderboardScope scope, int page, int records, Action<Response<LeaderboardScores>> callback);

        void GetLeaderboard(string leaderboardId, LeaderboardScope scope, string userName, string uniqueIdentifier, int records, Action<Response<LeaderboardScores>> callback);

        void GetRanks(string leaderboardId, string userName, string uniqueIdentifier, Action<Response<Ranks>> callback);

        void GetRank(string leaderboardId, string userName, string uniqueIdentifier, LeaderboardScope scope, Action<Response<int>> callback);

        void GetRanks(string leaderboardId, string userName, string uniqueIdentifier, LeaderboardScope[] scopes, Action<Response<Ranks>> callback);

        void GetEarnedAchievements(string userName, string uniqueIdentifier, Action<Response<ICollection<string>>> callback);

        void AchievementEarned(string achievementId, string userName, string uniqueIdentifier, Action<Response<Achievement>> callback);

        void LogApplicationStart(string uniqueIdentifier, Action<Response> callback);

        void LogError(string subject, string details, Action<Response> callback);
    }

    public interface IDriverConfiguration
    {
        /// <summary>
        /// Each method returns IDriverConfiguration, so calls can be chained.
        /// </summary>
        IDriverConfiguration ConnectTo(string url);

        IDriverConfiguration ConnectToTest();

        IDriverConfiguration NetworkAvailableCheck(Func<bool> networkCheck);
    }

    /// <summary>
    /// This is the read side of what IDriverConfiguration sets: the chosen URL and the network
    /// check.
    /// </summary>
    public interface IDriverData
    {
        string Url { get; }

        Func<bool> NetworkCheck { get; }
    }

    /// <summary>
    /// This is the API version and credentials supplied with each request.
    /// </summary>
    public interface IRequestContext
    {
        String ApiVersion { get; }

        String Secret { get; }

        String Key { get; }
    }
}
