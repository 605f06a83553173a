/*
 * Drives sign-in to Epic Online Services through shared static state. Init creates the platform
 * interface, and Tick pumps it every 0.1 seconds and fires delayed login retries. Login, Reauth
 * and LogOut start asynchronous flows whose SDK callbacks update the shared flags. InternalLogin
 * either signs an Epic account in through the Auth interface, after which EpicLogin exchanges that
 * for a Connect login, or sends a Steam session ticket straight to the Connect interface.
 * OnLoginCallback ends every flow and creates a Connect user when the account is unknown.
 * Extension helpers read IDs, presence records, user info and lobby attributes.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.UserInfo;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.Lobby;
using System;
using System.Reflection;
using CalteRia.Networking;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Achievements;
using Steamworks;

namespace CalteRia
{
    public static class EpicHelper
    {
        static private NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Init compares this against the dev and staging sandbox IDs, so it must be set before
        /// Init runs; an empty or unmatched value keeps the retail sandbox.
        /// </summary>
        public static string SandboxIDParam = "";
        
        public static PlatformInterface Interface { get; private set; } = null;
        /// <summary>
        /// Applied to all log categories only when Init succeeds, so changing it afterwards has no
        /// effect here.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.VeryVerbose;
        
        /// <summary>
        /// Stays "" for the retail sandbox; Init sets "Dev" or "Staging" when SandboxIDParam
        /// selects one.
        /// </summary>
        public static string SandboxVersion {   get; set; } = "";

        public static bool CanLinkAccount => false;
        public static bool StartedLinkAccount {   get; set; } = false;
        public static bool SettingsEpicLinked {   get; set; } = false;

        /// <summary>
        /// When non-empty, Login and Reauth pick the exchange-code login with this as token; a
        /// successful Auth login clears it, so the code is used once.
        /// </summary>
        public static string EOSAuthToken { get; set; } = "";

        public static bool CanLoginToEpic => false;


        public static bool LoginCancelledByUser { get; set; } = false;

        /// <summary>
        /// Takes priority over every other credential in Login. It is filled from the copied auth
        /// token after a successful Auth login and cleared when a refresh-token login fails.
        /// </summary>
        public static Token? RefreshToken { get; set; } = null;

        private static bool _initialized = false;
        /// <summary>
        /// Counts down in seconds to the next Interface.Tick; it starts at 0, so the first Tick
        /// pumps at once.
        /// </summary>
        private static float _epicUpdateTimer = 0;

        /// <summary>
        /// Epic account from a successful Auth login or account link; IsFullyAuth, the logout path
        /// and the post-login user info fetch depend on it being set.
        /// </summary>
        private static EpicAccountId _epicUserId = null;
        /// <summary>
        /// Product user returned by a successful Connect login.
        /// </summary>
        private static ProductUserId _localUserId = null;

        private static bool _loggingOut = false;
        private static bool _loggedIn = false;
        /// <summary>
        /// Set when a login flow starts and cleared by whichever callback ends it; while set, Login
        /// and Reauth refuse to start another flow.
        /// </summary>
        private static bool _loggingIn = false;
        private static bool _epicLoggingIn = false;
        /// <summary>
        /// Stores a Result as an int and is -1 until the first flow records an outcome, so
        /// FailedLastLogging is true before any login has finished.
        /// </summary>
        private static int _lastLoginResult = -1;
        /// <summary>
        /// Set on an unhandled Connect login failure and blocks Login until Login(true) clears it.
        /// </summary>
        private static bool _cancelledByUser = false;

        /// <summary>
        /// Saved when an external-auth Auth login reports InvalidUser; DoLinkAccount uses it to
        /// link the Epic account later.
        /// </summary>
        private static ContinuanceToken _linkAccountContinuance = null;

        /// <summary>
        /// Remembered so that EpicLogin can choose its credentials and the Tick retry repeats the
        /// same kind of login.
        /// </summary>
        private static LoginCredentialType _lastLoginCredType = LoginCredentialType.AccountPortal;

        /// <summary>
        /// Seconds left before Tick retries InternalLogin with retryAttempt true; 0 means no retry
        /// is pending.
        /// </summary>
        private static float _retryLoginDelay = 0;

        /// <summary>
        /// One-shot copy of SettingsEpicLinked for the current external-auth attempt, consumed
        /// before the ticket is sent.
        /// </summary>
        private static bool _tryLinkedAccount = false;

        /// <summary>
        /// Fixed 1024-byte buffer that Steam fills with the session ticket; _steamTicketSize
        /// receives the number of bytes written.
        /// </summary>
        static byte[] steamAuthTicketBuffer = new byte[1024];
        static uint _steamTicketSize = 0;
        /// <summary>
        /// Hex form of the current Steam ticket; while empty, InternalLogin fetches a new one
        /// before an external login.
        /// </summary>
        static string _steamAuthToken = "";

        static CallResult<EncryptedAppTicketResponse_t> _callResultRequestAuthToken = null;
        static CallResult<GetAuthSessionTicketResponse_t> _callResultSessionTicket = null;

        public static ProductUserId LocalUserId => _localUserId;
        public static EpicAccountId EpicUserId => _epicUserId;

        public static bool IsFullyAuth => _epicUserId != null;
        public static bool IsLoggedIn => _loggedIn && !_loggingOut;

        public static bool IsLoggingIn => _loggingIn || _epicLoggingIn;

        /// <summary>
        /// Also true while no login is running and the recorded result is still -1, since that does
        /// not match Result.Success.
        /// </summary>
        public static bool FailedLastLogging => !_loggingIn && (Result)_lastLoginResult != Result.Success;

        public static string LastLogInResultString => Enum.GetName(typeof(Result), (Result)_lastLoginResult);

        /// <summary>
        /// Does nothing when already initialized or in editor mode. If PlatformInterface.Initialize
        /// fails, _initialized stays false and a later call tries again, creating the Steam call
        /// results anew.
        /// </summary>
        static public void Init()
        {
            if (!_initialized && !ContextManager.Singleton.EditorMode)
            {
                _callResultRequestAuthToken = CallResult<EncryptedAppTicketResponse_t>.Create(OnEncryptedAppTicketResponse);
                _callResultSessionTicket = CallResult<GetAuthSessionTicketResponse_t>.Create(OnSessionTicketResponse);

                // The entry assembly's name and version become the product name and version
                // reported to the SDK.
                AssemblyName appName = Assembly.GetEntryAssembly().GetName();

                var initOpts = new InitializeOptions
                {
                    ProductName = appName.Name,
                    ProductVersion = appName.Version.ToString()
                };

                Result result = PlatformInterface.Initialize(ref initOpts);
                if (result == Result.Success)
                {
                    _initialized = true;

                    LoggingInterface.SetLogLevel(LogCategory.AllCategories, LogLevel);
                    LoggingInterface.SetCallback(EpicLogMessage);

                    string defaultDeploymentiD = EngineSettings.Singleton.EpicDevIDRetail;
                    string defaultSandboxID = EngineSettings.Singleton.EpicSandboxID;
                    // For example, a SandboxIDParam equal to EpicSandboxIDStaging swaps in the
                    // staging sandbox and deployment IDs and sets SandboxVersion to "Staging"; any
                    // other value keeps the retail IDs.
                    if (!string.IsNullOrEmpty(SandboxIDParam))
                    {
                        if (SandboxIDParam == EngineSettings.Singleton.EpicSandboxIDDev)
                        {
                            defaultSandboxID = EngineSettings.Singleton.EpicSandboxIDDev;
                            defaultDeploymentiD = EngineSettings.Singleton.EpicDevIDDev;
                            SandboxVersion = "Dev";
                        }
                        else if (SandboxIDParam == EngineSettings.Singleton.EpicSandboxIDStaging)
                        {
                            defaultSandboxID = EngineSettings.Singleton.EpicSandboxIDStaging;
                            defaultDeploymentiD = EngineSettings.Singleton.EpicDevIDStaging;
                            SandboxVersion = "Staging";
                        }
                    }

                    var options = new Options
                    {
                        ProductId = EngineSettings.Singleton.EpicProductID,
                        SandboxId = defaultSandboxID,
                        DeploymentId = defaultDeploymentiD,

                        ClientCredentials = new ClientCredentials()
                        {
                            ClientId = EngineSettings.Singleton.EpicClientID,
                            ClientSecret = EngineSettings.Singleton.EpicClientSecret
                        },
                        CacheDirectory = System.IO.Path.GetTempPath(),
                        EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER"
                    };

                    Interface = PlatformInterface.Create(ref options);

                    ConnectInterface connectInterface = Interface.GetConnectInterface();

                    AddNotifyAuthExpirationOptions addNotifyAuthExpirationOptions = new AddNotifyAuthExpirationOptions();
                    // Connect auth expiry leads to OnAuthExpired, and Connect login status changes
                    // lead to OnLoginStatusChanged, for as long as the platform lives.
                    connectInterface.AddNotifyAuthExpiration(ref addNotifyAuthExpirationOptions, null, OnAuthExpired);

                    Epic.OnlineServices.Connect.AddNotifyLoginStatusChangedOptions addNotifyLoginStatusChangedOptions = new Epic.OnlineServices.Connect.AddNotifyLoginStatusChangedOptions();
                    connectInterface.AddNotifyLoginStatusChanged(ref addNotifyLoginStatusChangedOptions, null, OnLoginStatusChanged);
                }
            }
        }

        static public string ByteArrayToString(byte[] ba)
        {
            // BitConverter yields text such as "0A-FF", and removing the dashes gives "0AFF".
            return BitConverter.ToString(ba).Replace("-", "");
        }

        static void OnSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback, bool bIOFailure)
        {
        }

        /// <summary>
        /// Called by Steam once an encrypted app ticket request completes. On success the ticket
        /// replaces _steamAuthToken and an external-auth login follows; on any other result the
        /// flow falls back to the account portal login.
        /// </summary>
        static void OnEncryptedAppTicketResponse(EncryptedAppTicketResponse_t pCallback, bool bIOFailure)
        {           
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                uint encryptedTicketSize = 0;
                // The first call, made with a null buffer and zero size, only reports the size
                // needed; the second call fills a buffer of exactly that size.
                SteamUser.GetEncryptedAppTicket(null, 0, out encryptedTicketSize);
                byte[] tmpEncryptedTicket = new byte[encryptedTicketSize];
                int maxSize = (int)encryptedTicketSize;
                SteamUser.GetEncryptedAppTicket(tmpEncryptedTicket, maxSize, out encryptedTicketSize);

                if (encryptedTicketSize > 0)
                {
                    _steamAuthToken = (string)tmpEncryptedTicket.ToHexString();
                }

                // If the ticket came back empty, the login still proceeds with whatever
                // _steamAuthToken already held.
                InternalLogin(LoginCredentialType.ExternalAuth);
            }
            else
            {
                InternalLogin(LoginCredentialType.AccountPortal);
            }
        }

        /// <summary>
        /// Unlike Login, this ignores _loggedIn and _cancelledByUser and never uses RefreshToken;
        /// only a login already in progress stops it.
        /// </summary>
        static public void Reauth()
        {
            if (_loggingIn)
            {
                return;
            }

            _loggingIn = true;

            if (EOSAuthToken.Length > 0)
            {
                InternalLogin(LoginCredentialType.ExchangeCode);
            }
            else
            {
                InternalLogin(LoginCredentialType.ExternalAuth);
            }            
        }

        /// <summary>
        /// Credentials are tried in priority order: refresh token, then exchange code, then the
        /// Steam external login. forceRetry only lifts the block left by an earlier unhandled
        /// failure.
        /// </summary>
        static public void Login(bool forceRetry = false)
        {
            if (forceRetry)
            {
                _cancelledByUser = false;
            }

            if (!_loggedIn && !_loggingIn && !_cancelledByUser)
            {
                // We should start logging in
                _loggingIn = true;

                if (Interface != null)
                {
                    if (RefreshToken != null)
                    {
                        InternalLogin(LoginCredentialType.RefreshToken);
                    }
                    else if (EOSAuthToken.Length > 0)
                    {
                        InternalLogin(LoginCredentialType.ExchangeCode);
                    }
                    else
                    {
                        InternalLogin(LoginCredentialType.ExternalAuth);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless OnAuthLoginCallback saved a continuance token from a failed
        /// external-auth login.
        /// </summary>
        static public void DoLinkAccount()
        {
            if (_linkAccountContinuance != null)
            {
                StartedLinkAccount = true;

                LinkEpicAccount(_linkAccountContinuance);
            }
        }
               
        /// <summary>
        /// Clearing _steamAuthToken makes the next external login fetch a fresh Steam session
        /// ticket instead of reusing the expired one.
        /// </summary>
        static void OnAuthExpired(ref AuthExpirationCallbackInfo data)
        {
            _loggedIn = false;
            _steamAuthToken = "";
            NetworkManagerBase.Singleton.LogIn(true);
        }

        static void OnLoginStatusChanged(ref Epic.OnlineServices.Connect.LoginStatusChangedCallbackInfo data)
        {
            // Only the NotLoggedIn status is acted on; other statuses leave _loggedIn unchanged.
            if (data.CurrentStatus == LoginStatus.NotLoggedIn)
            {
                _loggedIn = false;
            }
        }

        static void LinkEpicAccount(ContinuanceToken token)
        {
            AuthInterface authInterface = Interface.GetAuthInterface();

            var options = new Epic.OnlineServices.Auth.LinkAccountOptions()
            {
                ContinuanceToken = token,
                LocalUserId = null,
                LinkAccountFlags = LinkAccountFlags.NoFlags
            };

            // A null LocalUserId is passed together with the continuance token, and OnLinkUser
            // receives the outcome.
            authInterface.LinkAccount(ref options, null, OnLinkUser);
        }

        /// <summary>
        /// On success the linked account becomes the Epic user and EpicLogin continues to the
        /// Connect login. On failure the flow ends with the result recorded. StartedLinkAccount is
        /// reset in both cases.
        /// </summary>
        static void OnLinkUser(ref Epic.OnlineServices.Auth.LinkAccountCallbackInfo data)
        {
            if (data.ResultCode == Result.Success)
            {
                SettingsEpicLinked = true;
                // They should be logged in now, we should use the data.LocalUserId
                _linkAccountContinuance = null;
                _epicUserId = data.LocalUserId;
                EpicLogin();
            }
            else
            {
                SettingsEpicLinked = false;
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
            }

            StartedLinkAccount = false;
        }

        /// <summary>
        /// Called when the Connect login reports InvalidUser; the continuance token from that reply
        /// lets CreateUser make a product user for the same external credentials.
        /// </summary>
        static void CreateEpicUser(ContinuanceToken token)
        {
            ConnectInterface connectInterface = Interface.GetConnectInterface();

            var options = new CreateUserOptions();

            if (token != null)
            {
                options.ContinuanceToken = token;
            }

            connectInterface.CreateUser(ref options, null, OnCreateUser);
        }

        /// <summary>
        /// On success EpicLogin repeats the Connect login, now for an existing user, and
        /// OnLoginCallback stores the product user ID. On failure the flow ends with the result
        /// recorded.
        /// </summary>
        static void OnCreateUser(ref CreateUserCallbackInfo data)
        {
            if (data.ResultCode == Result.Success)
            {
                // It should be safe to continue logging in. We have an Epic UserId!
                EpicLogin();
            }
            else
            {
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;                
            }
        }

        /// <summary>
        /// Sends a Connect login with either the Steam ticket or an Epic auth access token,
        /// depending on how the flow started, and OnLoginCallback receives the reply.
        /// </summary>
        static void EpicLogin()
        {
            // CanLoginToEpic is always false here, so the block below copies no token and
            // useEpicToken stays false.
            _epicLoggingIn = CanLoginToEpic;

            Epic.OnlineServices.Connect.LoginOptions loginOptions = new Epic.OnlineServices.Connect.LoginOptions();

            Token? copiedUserAuthToken = null;
            bool useEpicToken = false;
            if (_epicLoggingIn)
            {
                var copyUserAuthToken = new Epic.OnlineServices.Auth.CopyUserAuthTokenOptions();
                var result = Interface.GetAuthInterface().CopyUserAuthToken(ref copyUserAuthToken, _epicUserId, out copiedUserAuthToken);

                useEpicToken = result != Result.Success || !SettingsEpicLinked;
            }

            Epic.OnlineServices.Connect.Credentials creds = new Epic.OnlineServices.Connect.Credentials();

            // Logins that did not start as ExternalAuth use the Epic auth token, copied here when
            // it was not copied above.
            if (_lastLoginCredType == LoginCredentialType.ExternalAuth && !useEpicToken)
            {
                creds.Type = ExternalCredentialType.SteamSessionTicket;
                creds.Token = _steamAuthToken;
            }
            else
            {
                if (copiedUserAuthToken == null)
                {
                    var copyAuthTokenOptions = new Epic.OnlineServices.Auth.CopyUserAuthTokenOptions();
                    Interface.GetAuthInterface().CopyUserAuthToken(ref copyAuthTokenOptions, _epicUserId, out copiedUserAuthToken);
                }
                // If the copy fails, copiedUserAuthToken stays null and a null token is sent.
                creds.Token = copiedUserAuthToken?.AccessToken;
                creds.Type = ExternalCredentialType.Epic;
            }

            loginOptions.Credentials = creds;

            loginOptions.UserLoginInfo = null;
            Interface.GetConnectInterface().Login(ref loginOptions, null, OnLoginCallback);
        }

        /// <summary>
        /// Starts one login attempt of the given kind. ExternalAuth first makes sure a Steam ticket
        /// exists, then either signs the Epic account in with it, when the settings say the account
        /// is linked, or goes straight to the Connect login. The other kinds go to the Auth login
        /// with the token chosen below. retryAttempt marks the call that Tick makes after the
        /// 5-second delay.
        /// </summary>
        static void InternalLogin(LoginCredentialType loginType, bool retryAttempt = false)
        {
            _lastLoginCredType = loginType;

            AuthInterface authInterface = Interface.GetAuthInterface();

            if (authInterface != null)
            {
                // This would be for the Epic portal log-in OR refresh token log in
                Utf8String id = null;
                Utf8String token = null;
                ExternalCredentialType externalType = ExternalCredentialType.Epic;

                // Account portal login sends neither an id nor a token.
                if (loginType == LoginCredentialType.AccountPortal)
                {

                }
                else if (loginType == LoginCredentialType.ExchangeCode)
                {
                    token = EOSAuthToken;
                }
                else if (loginType == LoginCredentialType.RefreshToken)
                {
                    // Login only chooses this kind when RefreshToken has a value.
                    token = RefreshToken.Value.RefreshToken;
                }

                if (loginType == LoginCredentialType.ExternalAuth)
                {
                    // Captured before the ticket check, so the recursive call below sees the same
                    // linked setting.
                    _tryLinkedAccount = SettingsEpicLinked;

                    // Without a ticket, this block fetches one and calls InternalLogin again with
                    // it; that inner call skips this block, and the outer call then returns.
                    if (string.IsNullOrEmpty(_steamAuthToken))
                    {
                        if (SteamHelper.Initialized && SteamUser.BLoggedOn())
                        {
                            // A fresh 1024-byte buffer is used for each request, and the identity
                            // string is passed as the ticket's intended recipient.
                            steamAuthTicketBuffer = new byte[1024];
                            _steamTicketSize = 0;

                            SteamNetworkingIdentity identity = new SteamNetworkingIdentity();
                            identity.SetGenericString("epiconlineservices");
                            SteamUser.GetAuthSessionTicket(steamAuthTicketBuffer, steamAuthTicketBuffer.Length, out _steamTicketSize, ref identity);
                            if (_steamTicketSize > 0)
                            {
                                byte[] bytes = new byte[_steamTicketSize];
                                // Only the bytes Steam wrote are copied; for example, a 240-byte
                                // ticket copies 240 of the 1024 buffer bytes before hex encoding.
                                Buffer.BlockCopy(steamAuthTicketBuffer, 0, bytes, 0, (int)_steamTicketSize);
                                _steamAuthToken = (string)bytes.ToHexString();

                                InternalLogin(LoginCredentialType.ExternalAuth);
                            }
                        }
                        else
                        {
                            // The first failure schedules a retry through Tick after 5 seconds and
                            // leaves _loggingIn set. The retry pass ends the flow instead, marking
                            // SteamOffline when Steam is initialized but not signed on.
                            if (!retryAttempt)
                            {
                                // First delay the request and retry in a few seconds first
                                _retryLoginDelay = 5;
                            }
                            else
                            {
                                if (SteamHelper.Initialized && !SteamUser.BLoggedOn())
                                {
                                    // Steam failed to log in, it's a network error
                                    NetworkManagerBase.Singleton.LastNetworkError = NetworkError.SteamOffline;
                                }

                                _loggedIn = false;
                                _loggingIn = false;
                            }
                        }
                        return;
                    }

                    // When the account is linked, the ticket goes to the Auth login as a Steam
                    // session ticket credential. Otherwise no Epic account is involved and the
                    // ticket goes straight to Connect.
                    if (_tryLinkedAccount)
                    {
                        _tryLinkedAccount = false;

                        token = _steamAuthToken;
                        externalType = ExternalCredentialType.SteamSessionTicket;
                    }
                    else
                    {
                        // This is where we need to use EOS ConnectAPI

                        ConnectInterface connectInterface = Interface.GetConnectInterface();

                        var connectOpts = new Epic.OnlineServices.Connect.LoginOptions()
                        {
                            UserLoginInfo = null,
                            Credentials = new Epic.OnlineServices.Connect.Credentials()
                            {
                                Type = ExternalCredentialType.SteamSessionTicket,
                                Token = _steamAuthToken
                            }
                        };

                        // OnLoginCallback handles the reply, and an InvalidUser result there leads
                        // to CreateEpicUser.
                        connectInterface.Login(ref connectOpts, null, OnLoginCallback);
                        return;
                    }
                }

                var options = new Epic.OnlineServices.Auth.LoginOptions()
                {
                    Credentials = new Epic.OnlineServices.Auth.Credentials()
                    {
                        Id = id,
                        Token = token,
                        Type = loginType,
                        ExternalType = externalType
                    }
                };
                // Requests basic profile, friends list and presence access for the Epic account.
                options.ScopeFlags = Epic.OnlineServices.Auth.AuthScopeFlags.BasicProfile | Epic.OnlineServices.Auth.AuthScopeFlags.FriendsList | Epic.OnlineServices.Auth.AuthScopeFlags.Presence;

                authInterface.Login(ref options, null, OnAuthLoginCallback);
            }
        }

        /// <summary>
        /// Final step of every login path. Success stores the product user, clears the login flags,
        /// and, when an Epic account is known, fetches its user info, achievements and friends.
        /// InvalidUser creates a user and leaves _loggingIn set until the repeat login answers. Any
        /// other error records the result and blocks automatic Login calls.
        /// </summary>
        static void OnLoginCallback(ref Epic.OnlineServices.Connect.LoginCallbackInfo data)
        { 
            if (data.ResultCode == Result.Success)
            {
                _localUserId = data.LocalUserId;

                _lastLoginResult = (int)data.ResultCode;
                _loggedIn = true;
                _loggingIn = false;

                _log.Info("Epic Online Services - Logged In");

                _epicLoggingIn = false;

                // Save off the Epic AccountId if it exists
                if (_epicUserId != null)
                {
                    UserInfoData userInfoData = GetUserInfo(_epicUserId);

                    NetworkManagerBase.Singleton.AddInfoMappingRequest(_localUserId, userInfoData, false);
                    
                    LoginStatus loginStatus = Interface.GetAuthInterface().GetLoginStatus(_epicUserId);
                    
                    _log.Info($"Logged In User[{userInfoData.DisplayName}]: ({loginStatus.ToString()})");

                    AchievementManagerBase.Singleton.FetchAchievements();
                    NetworkManagerBase.Singleton.FetchFriends();
                }

                NetworkManagerBase.Singleton.LoginResult(true);
            }
            else if (data.ResultCode == Result.InvalidUser)
            {
                // invalid user
                CreateEpicUser(data.ContinuanceToken);
            }
            else
            {
                //Unhandled error
                _log.Error($"Failed to login. Error code: {data.ResultCode.ToString()}");
                _loggingIn = false;

                if(data.ResultCode == Result.NoConnection)
                {
                    NetworkManagerBase.Singleton.LastNetworkError = NetworkError.Offline;
                }

                _lastLoginResult = (int)data.ResultCode;

                // Keeps Login from starting again on its own until a caller passes forceRetry.
                _cancelledByUser = true;
                _loggedIn = false;
                _epicLoggingIn = false;
            }
        }

        /// <summary>
        /// With an Epic account, logs out through Auth and finishes in OnLogoutCallback; with only
        /// a product user, clears local state at once. While an Auth logout is pending, _loggedIn
        /// is still true, so the Login(true) below only clears the cancel flag and the callback's
        /// Login() starts the new session.
        /// </summary>
        static public void LogOut(bool relog = false)
        {
            if (_loggingOut)
            {
                return;
            }

            if (IsLoggedIn && !IsLoggingIn)
            {
                if(EpicUserId != null)
                {
                    _loggingOut = true;

                    var options = new Epic.OnlineServices.Auth.LogoutOptions()
                    {
                        LocalUserId = EpicUserId
                    };

                    // relog is passed as client data; the callback below reads it to decide
                    // whether to call Login().
                    Interface.GetAuthInterface().Logout(ref options, relog, OnLogoutCallback);
                }
                else if(LocalUserId != null)
                {
                    _localUserId = null;
                    _loggingIn = false;
                    _loggedIn = false;

                    _log.Info("Epic Online Services - Logged Out");
                }
            }
            if (relog)
            {
                Login(true);
            }
        }

        /// <summary>
        /// Success clears the one-use exchange code, stores the Epic user, starts the Connect login
        /// through EpicLogin, and keeps the copied auth token as RefreshToken for later logins.
        /// </summary>
        static void OnAuthLoginCallback(ref Epic.OnlineServices.Auth.LoginCallbackInfo data)
        {
            _linkAccountContinuance = null;
            if (data.ResultCode == Result.Success)
            {
                EOSAuthToken = "";
                _epicUserId = data.LocalUserId;
                EpicLogin();

                _loggingIn = false;

                var copyUserAuthToken = new Epic.OnlineServices.Auth.CopyUserAuthTokenOptions();
                Token? authToken;
                Interface.GetAuthInterface().CopyUserAuthToken(ref copyUserAuthToken, EpicUserId, out authToken);
                if (authToken != null)
                {
                    RefreshToken = authToken;
                }

                return;
            }
            else if (data.ResultCode == Result.InvalidUser && _lastLoginCredType == LoginCredentialType.ExternalAuth)
            {
                SettingsEpicLinked = false;
                InternalLogin(_lastLoginCredType);
                _linkAccountContinuance = data.ContinuanceToken;
                return;
            }
            else
            {
                _log.Error("Failed to authenticate " + data.ResultCode.ToString());

                if (_lastLoginCredType == LoginCredentialType.RefreshToken)
                {
                    RefreshToken = null;
                }

                // A rejected persistent login falls back to the Steam external login instead of
                // ending the flow.
                if (data.ResultCode == Result.InvalidAuth && _lastLoginCredType == LoginCredentialType.PersistentAuth)
                {
                    InternalLogin(LoginCredentialType.ExternalAuth);
                    return;
                }
            }

            // Reached only by failures that have no fallback: the flow ends, the result is
            // recorded and the network manager disconnects.
            _loggingIn = false;
            _lastLoginResult = (int)data.ResultCode;
            NetworkManagerBase.Singleton.Disconnect(false);            
        }

        static void OnLogoutCallback(ref Epic.OnlineServices.Auth.LogoutCallbackInfo data)
        {
            // Persistent auth is deleted only after a successful logout, and its callback merely
            // logs failures.
            if (data.ResultCode == Result.Success)
            {
                // Log out is done, delete our persistent auth
                var options = new Epic.OnlineServices.Auth.DeletePersistentAuthOptions()
                {
                    RefreshToken = null
                };

                Interface.GetAuthInterface().DeletePersistentAuth(ref options, null, OnDeletePersistentAuthCallback);
            }
            else
            {
                _log.Error($"Failed to logout. Error code: {data.ResultCode.ToString()}");
            }
            // Local state is cleared whether or not the logout succeeded; a new Login starts only
            // when relog was requested.
            _epicUserId = null;
            _localUserId = null;
            _loggedIn = false;
            _loggingOut = false;

            // ClientData carries the relog flag that LogOut passed to Logout.
            if (data.ClientData is bool relog && relog)
            {
                Login();
            }
        }

        static void OnDeletePersistentAuthCallback(ref Epic.OnlineServices.Auth.DeletePersistentAuthCallbackInfo data)
        {
            if (data.ResultCode != Result.Success)
            {
                _log.Error($"Failed to delete persisten auth. Error code: {data.ResultCode.ToString()}");
            }
        }

        /// <summary>
        /// Expects the elapsed seconds for each frame. With 0.016-second frames the timer drops
        /// from 0.1 to -0.012 after 7 frames, so Interface.Tick runs about every seventh frame.
        /// </summary>
        static public void Tick(float deltaTime)
        {
            if (Interface != null)
            {
                _epicUpdateTimer -= deltaTime;
                if (_epicUpdateTimer <= 0f)
                {
                    // Call Tick 10 times a sec
                    _epicUpdateTimer = 0.1f;
                    Interface.Tick();
                }

                // Counts down the 5 seconds that InternalLogin sets after a first failed Steam
                // ticket attempt, then retries the same kind of login as a retry attempt.
                if (_retryLoginDelay > 0)
                {
                    _retryLoginDelay -= deltaTime;

                    if (_retryLoginDelay <= 0)
                    {
                        InternalLogin(_lastLoginCredType, true);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the platform and shuts the SDK down, then clears _initialized so that Init can
        /// create them again.
        /// </summary>
        static public void Uninit()
        {
            if (_initialized)
            {
                if (Interface != null)
                {
                    Interface.Release();
                    Interface = null;

                    PlatformInterface.Shutdown();
                }

                _initialized = false;
            }

            
        }


        /// <summary>
        /// Returns the account ID's string form from ToString, not a user-facing name.
        /// </summary>
        public static string GetDisplayName(this EpicAccountId id)
        {
            Utf8String outBuffer;
            id.ToString(out outBuffer);
            return outBuffer.ToString();
        }

        /// <summary>
        /// Returns the first record whose Key equals key, or null when none does; the array itself
        /// must not be null.
        /// </summary>
        public static DataRecord? FindPresenceDataRecord(this DataRecord[] datarecord, string key)
        {
            foreach (DataRecord record in datarecord)
            {
                if(record.Key == key)
                {
                    return record;
                }
            }
            return null;
        }

        public static string GetProductUserID(this ProductUserId id)
        {
            Utf8String outBuffer;
            id.ToString(out outBuffer);
            return outBuffer.ToString();
        }

        /// <summary>
        /// Copies the cached info for id as seen by the local Epic user; the cast throws
        /// InvalidOperationException if the copy leaves data null.
        /// </summary>
        static public UserInfoData GetUserInfo(EpicAccountId id)
        {
            UserInfoData? data = null;
            var copyUserInfoOptions = new CopyUserInfoOptions();
            copyUserInfoOptions.LocalUserId = EpicUserId;
            copyUserInfoOptions.TargetUserId = id;
            Interface.GetUserInfoInterface().CopyUserInfo(ref copyUserInfoOptions, out data);

            return (UserInfoData)data;
        }

        /// <summary>
        /// Returns null when the key is missing or the copy does not succeed; otherwise returns the
        /// attribute's data.
        /// </summary>
        public static AttributeData? GetLobbyParam(this LobbyDetails lobby, string paramName)
        {
            var options = new LobbyDetailsCopyAttributeByKeyOptions();
            options.AttrKey = paramName;
            Epic.OnlineServices.Lobby.Attribute? outLobbyAttribute = null;
            if (lobby.CopyAttributeByKey(ref options, out outLobbyAttribute) == Result.Success)
            {
                if (outLobbyAttribute != null)
                {
                    Epic.OnlineServices.Lobby.Attribute attr = (Epic.OnlineServices.Lobby.Attribute)outLobbyAttribute;
                    AttributeData? outLobbyAttribData = attr.Data;
                    return (AttributeData)outLobbyAttribData;
                }
            }
            return null;
        }

        static void EpicLogMessage(ref LogMessage message)
        {
            string debugMessage = $"EOS[{message.Level.ToString()}][{message.Category.ToString()}] {message.Message}";
            // Fatal and Error map to Error, Warning and Info map to Info, and every other level
            // goes to Debug.
            switch(message.Level)
            {
                case LogLevel.Fatal:
                case LogLevel.Error:
                    _log.Error(debugMessage);
                    break;
                case LogLevel.Warning:
                case LogLevel.Info:
                    _log.Info(debugMessage);
                    break;
                default:
                    _log.Debug(debugMessage);
                    break;
            }
        }
    }
}
