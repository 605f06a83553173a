// Stand-in for the EOS platform and logging interfaces, and the in-process services behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Friends;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.P2P;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.Reports;
using Epic.OnlineServices.Sanctions;
using Epic.OnlineServices.UserInfo;

namespace Epic.OnlineServices
{
	/// <summary>The online services, shared by every platform created in this process.</summary>
	internal static class EosBackend
	{
		internal class ProductUser
		{
			public ProductUserId Id;
			public ExternalAccountType AccountType;
			public string AccountId;
			public string DisplayName;
			public Platform.PlatformInterface Platform;
		}

		public static readonly object Lock = new object();
		public static readonly List<ProductUser> Users = new List<ProductUser>();
		static long _nextId;

		public static string NewId()
		{
			return (++_nextId).ToString("x32");
		}

		public static ProductUser FindUser(ProductUserId id)
		{
			return id == null ? null : Users.FirstOrDefault(u => u.Id.Equals(id));
		}

		/// <summary>Runs action for the platform the user is signed in on, at that platform's next Tick.</summary>
		public static void PostTo(ProductUserId user, Action action)
		{
			FindUser(user)?.Platform?.Post(action);
		}
	}
}

namespace Epic.OnlineServices.Platform
{
	public enum NetworkStatus
	{
		Disabled = 0,
		Offline = 1,
		Online = 2
	}

	public struct InitializeOptions
	{
		public Utf8String ProductName { get; set; }
		public Utf8String ProductVersion { get; set; }
	}

	public struct ClientCredentials
	{
		public Utf8String ClientId { get; set; }
		public Utf8String ClientSecret { get; set; }
	}

	public struct Options
	{
		public Utf8String ProductId { get; set; }
		public Utf8String SandboxId { get; set; }
		public Utf8String DeploymentId { get; set; }
		public ClientCredentials ClientCredentials { get; set; }
		public Utf8String CacheDirectory { get; set; }
		public Utf8String EncryptionKey { get; set; }
	}

	public sealed class PlatformInterface
	{
		static bool _initialized;

		readonly Queue<Action> _pending = new Queue<Action>();
		readonly AchievementsInterface _achievements;
		readonly AuthInterface _auth;
		readonly ConnectInterface _connect;
		readonly FriendsInterface _friends;
		readonly LobbyInterface _lobby;
		readonly P2PInterface _p2p;
		readonly PresenceInterface _presence;
		readonly ReportsInterface _reports;
		readonly SanctionsInterface _sanctions;
		readonly UserInfoInterface _userInfo;
		bool _released;

		PlatformInterface()
		{
			_achievements = new AchievementsInterface(this);
			_auth = new AuthInterface(this);
			_connect = new ConnectInterface(this);
			_friends = new FriendsInterface(this);
			_lobby = new LobbyInterface(this);
			_p2p = new P2PInterface(this);
			_presence = new PresenceInterface(this);
			_reports = new ReportsInterface(this);
			_sanctions = new SanctionsInterface(this);
			_userInfo = new UserInfoInterface(this);
		}

		public static Result Initialize(ref InitializeOptions options)
		{
			if (_initialized)
				return Result.AlreadyConfigured;
			_initialized = true;
			return Result.Success;
		}

		public static PlatformInterface Create(ref Options options)
		{
			return _initialized ? new PlatformInterface() : null;
		}

		public static Result Shutdown()
		{
			_initialized = false;
			return Result.Success;
		}

		internal void Post(Action action)
		{
			lock (_pending)
			{
				if (!_released)
					_pending.Enqueue(action);
			}
		}

		/// <summary>Delivers every callback and notification that is due.</summary>
		public void Tick()
		{
			while (true)
			{
				Action action;
				lock (_pending)
				{
					if (_pending.Count == 0)
						return;
					action = _pending.Dequeue();
				}
				action();
			}
		}

		public void Release()
		{
			lock (_pending)
			{
				_released = true;
				_pending.Clear();
			}
			lock (EosBackend.Lock)
			{
				foreach (EosBackend.ProductUser user in EosBackend.Users.Where(u => u.Platform == this))
					user.Platform = null;
			}
		}

		/// <summary>
		/// This stub always returns Online.
		/// </summary>
		public NetworkStatus GetNetworkStatus()
		{
			return NetworkStatus.Online;
		}

		public AchievementsInterface GetAchievementsInterface() { return _achievements; }
		public AuthInterface GetAuthInterface() { return _auth; }
		public ConnectInterface GetConnectInterface() { return _connect; }
		public FriendsInterface GetFriendsInterface() { return _friends; }
		public LobbyInterface GetLobbyInterface() { return _lobby; }
		public P2PInterface GetP2PInterface() { return _p2p; }
		public PresenceInterface GetPresenceInterface() { return _presence; }
		public ReportsInterface GetReportsInterface() { return _reports; }
		public SanctionsInterface GetSanctionsInterface() { return _sanctions; }
		public UserInfoInterface GetUserInfoInterface() { return _userInfo; }
	}
}

namespace Epic.OnlineServices.Logging
{
	public enum LogCategory
	{
		Core = 0,
		Auth = 1,
		Connect = 2,
		Lobby = 3,
		P2P = 4,
		AllCategories = 0x7fffffff
	}

	public enum LogLevel
	{
		Off = 0,
		Fatal = 100,
		Error = 200,
		Warning = 300,
		Info = 400,
		Verbose = 500,
		VeryVerbose = 600
	}

	public struct LogMessage
	{
		public Utf8String Category { get; set; }
		public Utf8String Message { get; set; }
		public LogLevel Level { get; set; }
	}

	public delegate void LogMessageFunc(ref LogMessage message);

	public static class LoggingInterface
	{
		static LogLevel _level = LogLevel.Info;
		static LogMessageFunc _callback;

		/// <summary>
		/// This stub ignores the category, so one level covers every category. The SDK keeps a
		/// separate level for each category.
		/// </summary>
		public static Result SetLogLevel(LogCategory logCategory, LogLevel logLevel)
		{
			_level = logLevel;
			return Result.Success;
		}

		public static Result SetCallback(LogMessageFunc callback)
		{
			_callback = callback;
			return Result.Success;
		}

		/// <summary>Reports what the services did, as the SDK's own log does.</summary>
		internal static void Log(LogCategory category, LogLevel level, string message)
		{
			if (_callback != null && level <= _level)
			{
				var logMessage = new LogMessage { Category = category.ToString(), Message = message, Level = level };
				_callback(ref logMessage);
			}
		}
	}
}
