// Stand-in for the smaller EOS interfaces the engine calls: presence, friends and user info (of
// Epic accounts, of which this process has none), sanctions (none are placed here), player
// reports (kept in memory) and achievements (none are unlocked through EOS here).
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Presence
{
	public enum Status
	{
		Offline = 0,
		Online = 1,
		Away = 2,
		ExtendedAway = 3,
		DoNotDisturb = 4
	}

	public struct DataRecord { public Utf8String Key { get; set; } public Utf8String Value { get; set; } }
	public struct Info { public Status Status { get; set; } public EpicAccountId UserId { get; set; } public DataRecord[] Records { get; set; } }
	public struct CopyPresenceOptions { public EpicAccountId LocalUserId { get; set; } public EpicAccountId TargetUserId { get; set; } }
	public struct CreatePresenceModificationOptions { public EpicAccountId LocalUserId { get; set; } }
	public struct PresenceModificationSetDataOptions { public DataRecord[] Records { get; set; } }
	public struct SetPresenceOptions { public EpicAccountId LocalUserId { get; set; } public PresenceModification PresenceModificationHandle { get; set; } }
	public struct SetPresenceCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public EpicAccountId LocalUserId { get; set; } }
	public struct AddNotifyOnPresenceChangedOptions { }
	public struct PresenceChangedCallbackInfo { public object ClientData { get; set; } public EpicAccountId LocalUserId { get; set; } public EpicAccountId PresenceUserId { get; set; } }

	public delegate void SetPresenceCompleteCallback(ref SetPresenceCallbackInfo data);
	public delegate void OnPresenceChangedCallback(ref PresenceChangedCallbackInfo data);

	public sealed class PresenceModification
	{
		internal DataRecord[] Records = new DataRecord[0];

		/// <summary>
		/// This stub replaces the whole record set. The SDK adds new keys and updates existing
		/// ones, keeping the rest.
		/// </summary>
		public Result SetData(ref PresenceModificationSetDataOptions options)
		{
			if (options.Records == null)
				return Result.InvalidParameters;
			Records = options.Records;
			return Result.Success;
		}

		public void Release()
		{
		}
	}

	public sealed class PresenceInterface
	{
		readonly PlatformInterface _platform;
		ulong _nextNotification;

		internal PresenceInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		public Result CopyPresence(ref CopyPresenceOptions options, out Info? outPresence)
		{
			outPresence = null;
			return options.LocalUserId == null ? Result.InvalidUser : Result.NotFound;
		}

		public Result CreatePresenceModification(ref CreatePresenceModificationOptions options, out PresenceModification outPresenceModificationHandle)
		{
			outPresenceModificationHandle = options.LocalUserId == null ? null : new PresenceModification();
			return options.LocalUserId == null ? Result.InvalidUser : Result.Success;
		}

		/// <summary>
		/// This stub ignores the modification handle and always completes with InvalidUser, even
		/// when a local id is given.
		/// </summary>
		public void SetPresence(ref SetPresenceOptions options, object clientData, SetPresenceCompleteCallback completionDelegate)
		{
			var info = new SetPresenceCallbackInfo { ResultCode = Result.InvalidUser, ClientData = clientData, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		/// <summary>
		/// This stub only counts up an id and never keeps the handler, so the handler is never
		/// called. RemoveNotifyOnPresenceChanged does nothing here as a result.
		/// </summary>
		public ulong AddNotifyOnPresenceChanged(ref AddNotifyOnPresenceChangedOptions options, object clientData, OnPresenceChangedCallback notificationHandler)
		{
			return ++_nextNotification;
		}

		public void RemoveNotifyOnPresenceChanged(ulong inId)
		{
		}
	}
}

namespace Epic.OnlineServices.Friends
{
	public struct QueryFriendsOptions { public EpicAccountId LocalUserId { get; set; } }
	public struct QueryFriendsCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public EpicAccountId LocalUserId { get; set; } }
	public struct GetFriendsCountOptions { public EpicAccountId LocalUserId { get; set; } }
	public struct GetFriendAtIndexOptions { public EpicAccountId LocalUserId { get; set; } public int Index { get; set; } }

	public delegate void OnQueryFriendsCallback(ref QueryFriendsCallbackInfo data);

	public sealed class FriendsInterface
	{
		readonly PlatformInterface _platform;

		internal FriendsInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// This stub always completes with InvalidUser, whatever the local id, so the friends count
		/// stays 0.
		/// </summary>
		public void QueryFriends(ref QueryFriendsOptions options, object clientData, OnQueryFriendsCallback completionDelegate)
		{
			var info = new QueryFriendsCallbackInfo { ResultCode = Result.InvalidUser, ClientData = clientData, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		public int GetFriendsCount(ref GetFriendsCountOptions options)
		{
			return 0;
		}

		public EpicAccountId GetFriendAtIndex(ref GetFriendAtIndexOptions options)
		{
			return null;
		}
	}
}

namespace Epic.OnlineServices.UserInfo
{
	public struct UserInfoData
	{
		public EpicAccountId UserId { get; set; }
		public Utf8String Country { get; set; }
		public Utf8String DisplayName { get; set; }
		public Utf8String PreferredLanguage { get; set; }
		public Utf8String Nickname { get; set; }
	}

	public struct QueryUserInfoOptions { public EpicAccountId LocalUserId { get; set; } public EpicAccountId TargetUserId { get; set; } }
	public struct QueryUserInfoCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public EpicAccountId LocalUserId { get; set; } public EpicAccountId TargetUserId { get; set; } }
	public struct CopyUserInfoOptions { public EpicAccountId LocalUserId { get; set; } public EpicAccountId TargetUserId { get; set; } }

	public delegate void OnQueryUserInfoCallback(ref QueryUserInfoCallbackInfo data);

	public sealed class UserInfoInterface
	{
		readonly PlatformInterface _platform;

		internal UserInfoInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// This stub always completes with NotFound, and CopyUserInfo never returns data.
		/// </summary>
		public void QueryUserInfo(ref QueryUserInfoOptions options, object clientData, OnQueryUserInfoCallback completionDelegate)
		{
			var info = new QueryUserInfoCallbackInfo { ResultCode = Result.NotFound, ClientData = clientData, LocalUserId = options.LocalUserId, TargetUserId = options.TargetUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		public Result CopyUserInfo(ref CopyUserInfoOptions options, out UserInfoData? outUserInfo)
		{
			outUserInfo = null;
			return Result.NotFound;
		}
	}
}

namespace Epic.OnlineServices.Sanctions
{
	public struct PlayerSanction { public long TimePlaced { get; set; } public Utf8String Action { get; set; } public long TimeExpires { get; set; } public Utf8String ReferenceId { get; set; } }
	public struct QueryActivePlayerSanctionsOptions { public ProductUserId TargetUserId { get; set; } public ProductUserId LocalUserId { get; set; } }
	public struct QueryActivePlayerSanctionsCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public ProductUserId TargetUserId { get; set; } public ProductUserId LocalUserId { get; set; } }
	public struct GetPlayerSanctionCountOptions { public ProductUserId TargetUserId { get; set; } }
	public struct CopyPlayerSanctionByIndexOptions { public ProductUserId TargetUserId { get; set; } public uint SanctionIndex { get; set; } }

	public delegate void OnQueryActivePlayerSanctionsCallback(ref QueryActivePlayerSanctionsCallbackInfo data);

	public sealed class SanctionsInterface
	{
		readonly PlatformInterface _platform;

		internal SanctionsInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// This stub checks only that the target user exists and ignores LocalUserId. A successful
		/// query still finds no sanctions.
		/// </summary>
		public void QueryActivePlayerSanctions(ref QueryActivePlayerSanctionsOptions options, object clientData, OnQueryActivePlayerSanctionsCallback completionDelegate)
		{
			Result result;
			lock (EosBackend.Lock)
			{
				result = EosBackend.FindUser(options.TargetUserId) == null ? Result.InvalidUser : Result.Success;
			}
			var info = new QueryActivePlayerSanctionsCallbackInfo { ResultCode = result, ClientData = clientData, TargetUserId = options.TargetUserId, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		/// <summary>
		/// This stub always returns 0, whereas the SDK counts the sanctions cached by the last
		/// query.
		/// </summary>
		public uint GetPlayerSanctionCount(ref GetPlayerSanctionCountOptions options)
		{
			return 0;
		}

		public Result CopyPlayerSanctionByIndex(ref CopyPlayerSanctionByIndexOptions options, out PlayerSanction? outSanction)
		{
			outSanction = null;
			return Result.NotFound;
		}
	}
}

namespace Epic.OnlineServices.Reports
{
	public enum PlayerReportsCategory
	{
		Invalid = 0,
		Cheating = 1,
		Exploiting = 2,
		OffensiveProfile = 3,
		VerbalAbuse = 4,
		Scamming = 5,
		Spamming = 6,
		Other = 7
	}

	public struct SendPlayerBehaviorReportOptions
	{
		public ProductUserId ReporterUserId { get; set; }
		public ProductUserId ReportedUserId { get; set; }
		public PlayerReportsCategory Category { get; set; }
		public Utf8String Message { get; set; }
		public Utf8String Context { get; set; }
	}

	public struct SendPlayerBehaviorReportCompleteCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } }

	public delegate void OnSendPlayerBehaviorReportCompleteCallback(ref SendPlayerBehaviorReportCompleteCallbackInfo data);

	public sealed class ReportsInterface
	{
		internal static readonly List<SendPlayerBehaviorReportOptions> Received = new List<SendPlayerBehaviorReportOptions>();
		readonly PlatformInterface _platform;

		internal ReportsInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// This stub stores a report in Received instead of sending it, and leaves Message and
		/// Context unchecked.
		/// </summary>
		public void SendPlayerBehaviorReport(ref SendPlayerBehaviorReportOptions options, object clientData, OnSendPlayerBehaviorReportCompleteCallback completionDelegate)
		{
			Result result = Result.InvalidParameters;
			lock (EosBackend.Lock)
			{
				if (EosBackend.FindUser(options.ReporterUserId) != null && EosBackend.FindUser(options.ReportedUserId) != null && options.Category != PlayerReportsCategory.Invalid)
				{
					Received.Add(options);
					result = Result.Success;
				}
			}
			var info = new SendPlayerBehaviorReportCompleteCallbackInfo { ResultCode = result, ClientData = clientData };
			_platform.Post(() => completionDelegate(ref info));
		}
	}
}

namespace Epic.OnlineServices.Achievements
{
	public struct PlayerAchievement { public Utf8String AchievementId { get; set; } public double Progress { get; set; } public DateTimeOffset? UnlockTime { get; set; } }
	public struct GetPlayerAchievementCountOptions { public ProductUserId UserId { get; set; } }
	public struct CopyPlayerAchievementByIndexOptions { public ProductUserId TargetUserId { get; set; } public uint AchievementIndex { get; set; } public ProductUserId LocalUserId { get; set; } }
	public struct OnQueryPlayerAchievementsCompleteCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public ProductUserId UserId { get; set; } }
	public struct OnUnlockAchievementsCompleteCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public ProductUserId UserId { get; set; } public uint AchievementsCount { get; set; } }

	public sealed class AchievementsInterface
	{
		readonly PlatformInterface _platform;

		internal AchievementsInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// This stub always returns 0, and CopyPlayerAchievementByIndex always returns NotFound, so
		/// no achievement is ever seen as progressed or unlocked.
		/// </summary>
		public uint GetPlayerAchievementCount(ref GetPlayerAchievementCountOptions options)
		{
			return 0;
		}

		public Result CopyPlayerAchievementByIndex(ref CopyPlayerAchievementByIndexOptions options, out PlayerAchievement? outAchievement)
		{
			outAchievement = null;
			return Result.NotFound;
		}
	}
}
