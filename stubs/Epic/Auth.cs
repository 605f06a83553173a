// Stand-in for the EOS Auth (Epic account) and Connect (product user) interfaces. No Epic account
// exists in this process: an Epic account sign-in is refused (there is no browser for the account
// portal). A Steam session ticket signs in to Connect: the first time it answers InvalidUser with
// a continuance token, CreateUser makes the product user, and later sign-ins find it.
using System;
using System.Linq;
using System.Text;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Auth
{
	public enum LoginCredentialType
	{
		Password = 0,
		ExchangeCode = 1,
		PersistentAuth = 2,
		DeviceCode = 3,
		Developer = 4,
		RefreshToken = 5,
		AccountPortal = 6,
		ExternalAuth = 7
	}

	[Flags]
	public enum AuthScopeFlags
	{
		NoFlags = 0,
		BasicProfile = 0x1,
		FriendsList = 0x2,
		Presence = 0x4
	}

	public enum LinkAccountFlags
	{
		NoFlags = 0
	}

	public struct Credentials
	{
		public Utf8String Id { get; set; }
		public Utf8String Token { get; set; }
		public LoginCredentialType Type { get; set; }
		public ExternalCredentialType ExternalType { get; set; }
	}

	public struct Token
	{
		public EpicAccountId AccountId { get; set; }
		public Utf8String AccessToken { get; set; }
		public Utf8String RefreshToken { get; set; }
	}

	public struct LoginOptions
	{
		public Credentials? Credentials { get; set; }
		public AuthScopeFlags ScopeFlags { get; set; }
	}

	public struct LoginCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public EpicAccountId LocalUserId { get; set; }
		public ContinuanceToken ContinuanceToken { get; set; }
	}

	public struct LinkAccountOptions
	{
		public LinkAccountFlags LinkAccountFlags { get; set; }
		public ContinuanceToken ContinuanceToken { get; set; }
		public EpicAccountId LocalUserId { get; set; }
	}

	public struct LinkAccountCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public EpicAccountId LocalUserId { get; set; }
	}

	public struct LogoutOptions
	{
		public EpicAccountId LocalUserId { get; set; }
	}

	public struct LogoutCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public EpicAccountId LocalUserId { get; set; }
	}

	public struct DeletePersistentAuthOptions
	{
		public Utf8String RefreshToken { get; set; }
	}

	public struct DeletePersistentAuthCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
	}

	public struct CopyUserAuthTokenOptions
	{
	}

	public delegate void OnLoginCallback(ref LoginCallbackInfo data);
	public delegate void OnLinkAccountCallback(ref LinkAccountCallbackInfo data);
	public delegate void OnLogoutCallback(ref LogoutCallbackInfo data);
	public delegate void OnDeletePersistentAuthCallback(ref DeletePersistentAuthCallbackInfo data);

	public sealed class AuthInterface
	{
		readonly PlatformInterface _platform;

		internal AuthInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
		{
			// Every credential type except AccountPortal and ExternalAuth (password, exchange
			// code, persistent auth, device code, developer, refresh token) ends in InvalidAuth in
			// this stub, whereas the EOS SDK signs in with valid credentials of those kinds.
			var info = new LoginCallbackInfo { ResultCode = Result.InvalidAuth, ClientData = clientData };
			Credentials credentials = options.Credentials.GetValueOrDefault();
			if (credentials.Type == LoginCredentialType.AccountPortal)
			{
				info.ResultCode = Result.Canceled;
			}
			else if (credentials.Type == LoginCredentialType.ExternalAuth)
			{
				// A valid external ticket has no Epic account linked to it here.
				ContinuanceToken token = Connect.ConnectInterface.ReadExternalCredentials(credentials.ExternalType, credentials.Token);
				if (token != null)
				{
					info.ResultCode = Result.InvalidUser;
					info.ContinuanceToken = token;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public void LinkAccount(ref LinkAccountOptions options, object clientData, OnLinkAccountCallback completionDelegate)
		{
			// In this stub, linking always gives InvalidUser and nothing is linked, whereas the
			// EOS SDK links the continuance token to the signed-in Epic account.
			var info = new LinkAccountCallbackInfo { ResultCode = Result.InvalidUser, ClientData = clientData };
			_platform.Post(() => completionDelegate(ref info));
		}

		public void Logout(ref LogoutOptions options, object clientData, OnLogoutCallback completionDelegate)
		{
			// Logout always gives InvalidUser in this stub, since no Epic account is ever signed
			// in here.
			var info = new LogoutCallbackInfo { ResultCode = Result.InvalidUser, ClientData = clientData, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		public void DeletePersistentAuth(ref DeletePersistentAuthOptions options, object clientData, OnDeletePersistentAuthCallback completionDelegate)
		{
			// Always gives Success and ignores the refresh token, because this stub stores no
			// persistent auth to delete.
			var info = new DeletePersistentAuthCallbackInfo { ResultCode = Result.Success, ClientData = clientData };
			_platform.Post(() => completionDelegate(ref info));
		}

		public Result CopyUserAuthToken(ref CopyUserAuthTokenOptions options, EpicAccountId localUserId, out Token? outUserAuthToken)
		{
			// No token is ever given here: InvalidUser for any id, unlike the EOS SDK, which
			// copies the token of a signed-in Epic account.
			outUserAuthToken = null;
			return Result.InvalidUser;
		}

		public LoginStatus GetLoginStatus(EpicAccountId localUserId)
		{
			// NotLoggedIn for every id in this stub.
			return LoginStatus.NotLoggedIn;
		}
	}
}

namespace Epic.OnlineServices.Connect
{
	public struct UserLoginInfo
	{
		public Utf8String DisplayName { get; set; }
	}

	public struct LoginOptions
	{
		public Credentials? Credentials { get; set; }
		public UserLoginInfo? UserLoginInfo { get; set; }
	}

	public struct LoginCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
		public ContinuanceToken ContinuanceToken { get; set; }
	}

	public struct CreateUserCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
	}

	public struct AddNotifyAuthExpirationOptions
	{
	}

	public struct AuthExpirationCallbackInfo
	{
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
	}

	public struct AddNotifyLoginStatusChangedOptions
	{
	}

	public struct LoginStatusChangedCallbackInfo
	{
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
		public LoginStatus PreviousStatus { get; set; }
		public LoginStatus CurrentStatus { get; set; }
	}

	public struct QueryProductUserIdMappingsOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public ProductUserId[] ProductUserIds { get; set; }
	}

	public struct QueryProductUserIdMappingsCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
	}

	public struct GetProductUserIdMappingOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public ExternalAccountType AccountIdType { get; set; }
		public ProductUserId TargetProductUserId { get; set; }
	}

	public struct GetProductUserExternalAccountCountOptions
	{
		public ProductUserId TargetUserId { get; set; }
	}

	public struct ExternalAccountInfo
	{
		public ProductUserId ProductUserId { get; set; }
		public Utf8String DisplayName { get; set; }
		public Utf8String AccountId { get; set; }
		public ExternalAccountType AccountIdType { get; set; }
		public DateTimeOffset? LastLoginTime { get; set; }
	}

	public struct QueryExternalAccountMappingsOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public ExternalAccountType AccountIdType { get; set; }
		public Utf8String[] ExternalAccountIds { get; set; }
	}

	public struct QueryExternalAccountMappingsCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public ProductUserId LocalUserId { get; set; }
	}

	public struct GetExternalAccountMappingsOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public ExternalAccountType AccountIdType { get; set; }
		public Utf8String TargetExternalUserId { get; set; }
	}

	public delegate void OnLoginCallback(ref LoginCallbackInfo data);
	public delegate void OnCreateUserCallback(ref CreateUserCallbackInfo data);
	public delegate void OnAuthExpirationCallback(ref AuthExpirationCallbackInfo data);
	public delegate void OnLoginStatusChangedCallback(ref LoginStatusChangedCallbackInfo data);
	public delegate void OnQueryProductUserIdMappingsCallback(ref QueryProductUserIdMappingsCallbackInfo data);
	public delegate void OnQueryExternalAccountMappingsCallback(ref QueryExternalAccountMappingsCallbackInfo data);

	public sealed class ConnectInterface
	{
		readonly PlatformInterface _platform;
		ulong _nextNotification;

		internal ConnectInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// Reads a Steam session ticket (hex of "steamid:identity:number", as this process's Steam
		/// client writes them) made for the "epiconlineservices" identity. Null when it is not one.
		/// </summary>
		internal static ContinuanceToken ReadExternalCredentials(ExternalCredentialType type, string token)
		{
			if (type != ExternalCredentialType.SteamSessionTicket || string.IsNullOrEmpty(token) || token.Length % 2 != 0)
				return null;
			try
			{
				string[] parts = Encoding.UTF8.GetString(Convert.FromHexString(token)).Split(':');
				if (parts.Length != 3 || parts[1] != "epiconlineservices" || !ulong.TryParse(parts[0], out ulong steamId))
					return null;
				return new ContinuanceToken { AccountType = ExternalAccountType.Steam, AccountId = parts[0], DisplayName = Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(steamId)) };
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
		{
			var info = new LoginCallbackInfo { ResultCode = Result.InvalidAuth, ClientData = clientData };
			Credentials credentials = options.Credentials.GetValueOrDefault();
			ContinuanceToken external = ReadExternalCredentials(credentials.Type, credentials.Token);
			if (external != null)
			{
				lock (EosBackend.Lock)
				{
					EosBackend.ProductUser user = EosBackend.Users.FirstOrDefault(u => u.AccountType == external.AccountType && u.AccountId == external.AccountId);
					if (user == null)
					{
						info.ResultCode = Result.InvalidUser;
						info.ContinuanceToken = external;
					}
					else
					{
						user.Platform = _platform;
						info.ResultCode = Result.Success;
						info.LocalUserId = user.Id;
						Logging.LoggingInterface.Log(Logging.LogCategory.Connect, Logging.LogLevel.Info, $"Logged in as product user {user.Id}");
					}
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public void CreateUser(ref CreateUserOptions options, object clientData, OnCreateUserCallback completionDelegate)
		{
			var info = new CreateUserCallbackInfo { ResultCode = Result.InvalidParameters, ClientData = clientData };
			ContinuanceToken token = options.ContinuanceToken;
			if (token != null)
			{
				lock (EosBackend.Lock)
				{
					EosBackend.ProductUser user = EosBackend.Users.FirstOrDefault(u => u.AccountType == token.AccountType && u.AccountId == token.AccountId);
					if (user == null)
					{
						user = new EosBackend.ProductUser { Id = ProductUserId.FromString(EosBackend.NewId()), AccountType = token.AccountType, AccountId = token.AccountId, DisplayName = token.DisplayName };
						EosBackend.Users.Add(user);
					}
					user.Platform = _platform;
					info.ResultCode = Result.Success;
					info.LocalUserId = user.Id;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		/// <summary>Sign-ins here do not expire and their status only changes by signing in.</summary>
		public ulong AddNotifyAuthExpiration(ref AddNotifyAuthExpirationOptions options, object clientData, OnAuthExpirationCallback notification)
		{
			// The notification delegate is never called in this stub, unlike in the EOS SDK. Only
			// a fresh id (1, 2, ...) comes back, from a counter shared with
			// AddNotifyLoginStatusChanged.
			return ++_nextNotification;
		}

		public ulong AddNotifyLoginStatusChanged(ref AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification)
		{
			// The delegate is never called in this stub, not even when Login or CreateUser signs a
			// user in. The EOS SDK reports such status changes to it.
			return ++_nextNotification;
		}

		public void QueryProductUserIdMappings(ref QueryProductUserIdMappingsOptions options, object clientData, OnQueryProductUserIdMappingsCallback completionDelegate)
		{
			Result result;
			lock (EosBackend.Lock)
			{
				result = EosBackend.FindUser(options.LocalUserId) == null ? Result.InvalidUser : Result.Success;
			}
			var info = new QueryProductUserIdMappingsCallbackInfo { ResultCode = result, ClientData = clientData, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		public Result GetProductUserIdMapping(ref GetProductUserIdMappingOptions options, out Utf8String outBuffer)
		{
			outBuffer = null;
			lock (EosBackend.Lock)
			{
				EosBackend.ProductUser user = EosBackend.FindUser(options.TargetProductUserId);
				if (user == null || user.AccountType != options.AccountIdType)
					return Result.NotFound;
				outBuffer = user.AccountId;
				return Result.Success;
			}
		}

		public uint GetProductUserExternalAccountCount(ref GetProductUserExternalAccountCountOptions options)
		{
			lock (EosBackend.Lock)
			{
				// This stub keeps one external account per product user, so the count is only 0 or
				// 1. In EOS a product user can have several linked accounts.
				return EosBackend.FindUser(options.TargetUserId) == null ? 0u : 1u;
			}
		}

		public Result CopyProductUserExternalAccountByIndex(ref CopyProductUserExternalAccountByIndexOptions options, out ExternalAccountInfo? outExternalAccountInfo)
		{
			outExternalAccountInfo = null;
			lock (EosBackend.Lock)
			{
				EosBackend.ProductUser user = EosBackend.FindUser(options.TargetUserId);
				if (user == null || options.ExternalAccountInfoIndex != 0)
					return Result.NotFound;
				outExternalAccountInfo = new ExternalAccountInfo { ProductUserId = user.Id, DisplayName = user.DisplayName, AccountId = user.AccountId, AccountIdType = user.AccountType };
				return Result.Success;
			}
		}

		public void QueryExternalAccountMappings(ref QueryExternalAccountMappingsOptions options, object clientData, OnQueryExternalAccountMappingsCallback completionDelegate)
		{
			// Always gives Success without querying anything. GetExternalAccountMapping then reads
			// the in-process user list directly, so an id that was never created yields null
			// there.
			var info = new QueryExternalAccountMappingsCallbackInfo { ResultCode = Result.Success, ClientData = clientData, LocalUserId = options.LocalUserId };
			_platform.Post(() => completionDelegate(ref info));
		}

		public ProductUserId GetExternalAccountMapping(ref GetExternalAccountMappingsOptions options)
		{
			string accountId = options.TargetExternalUserId;
			ExternalAccountType type = options.AccountIdType;
			lock (EosBackend.Lock)
			{
				return EosBackend.Users.FirstOrDefault(u => u.AccountType == type && u.AccountId == accountId)?.Id;
			}
		}
	}
}
