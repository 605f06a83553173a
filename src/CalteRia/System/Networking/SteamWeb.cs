/*
 * Talks to the Steam Web API's IGameNotificationsService using plain classes that Newtonsoft.Json
 * serializes by member name, so the lowercase fields become the JSON property names.
 * AsyncMultiplayer is a lazily created singleton. Its CreateSession runs four requests in a fixed
 * order. First, two GET calls carry JSON in input_json: one enumerates the current user's sessions
 * and one fetches the details of a set session ID. Then two POST calls carry JSON as the body: one
 * creates a session and one updates a session. Most responses are printed to the console, and
 * nothing is returned.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Steamworks;
using CalteRia.Helper;
using System.Collections.Generic;

namespace CalteRia.Networking
{
	public class GameNotificationGetSessions
	{
		public uint appid;
		public ulong steamid;
		/// <summary>
		/// Both include flags are sent as the string "1", not as a boolean or a number.
		/// </summary>
		public string include_all_user_messages = "1";
		public string include_auth_user_message = "1";

		public GameNotificationGetSessions(ulong id) { steamid = id; }
	}

	public class GameNotificationUser
	{
		public ulong steamid;
		/// <summary>
		/// Newtonsoft writes this enum as its number unless a converter is configured.
		/// </summary>
		public GNState state;
		/// <summary>
		/// Title and message start as empty tokens, so callers can set token and variables without
		/// a null check.
		/// </summary>
		public GameNotifcationToken title = new GameNotifcationToken();
		public GameNotifcationToken message = new GameNotifcationToken();

		public GameNotificationUser(ulong id) { steamid = id; }
	}

	public class GameNotificationVariable
	{
		public string key;
		public string value;

		public GameNotificationVariable(string k, string v)
		{
			key = k;
			value = v;
		}
	}

	/// <summary>
	/// Holds a token string plus the key and value pairs sent with it.
	/// </summary>
	public class GameNotifcationToken
	{
		public string token;
		public List<GameNotificationVariable> variables = new List<GameNotificationVariable>();
	}

	public class GameNotificationCreateSession
	{
		public string context;
		public GameNotifcationToken title = new GameNotifcationToken();
		public List<GameNotificationUser> users = new List<GameNotificationUser>();
	}

	public class GameNotificationUpdateSession
	{
		/// <summary>
		/// The session ID is a string here but a ulong in GameNotificationGetSessionInfo, so one
		/// serializes as a quoted JSON string and the other as a JSON number.
		/// </summary>
		public string sessionid;
		public GameNotifcationToken title = new GameNotifcationToken();
		public List<GameNotificationUser> users = new List<GameNotificationUser>();
	}

	public class GameNotificationGetSessionInfo
	{
		public ulong sessionid;
		public string include_all_user_messages = "1";
	}

	public class GameNotificationGetSessionDetails
	{
		public uint appid;
		/// <summary>
		/// Each entry asks for the details of one session.
		/// </summary>
		public List<GameNotificationGetSessionInfo> sessions = new List<GameNotificationGetSessionInfo>();
	}

	// Multiplayer platform agnostic singleton
	public class AsyncMultiplayer
	{
		public const string STEAM_WEB_API						= "YOUR_STEAM_WEB_API_KEY";
		/// <summary>
		/// Each URL is rebuilt on every access from the configured base URL. The POST templates
		/// take the key then the app ID, while the GET templates take input_json then the key, so
		/// string.Format arguments must follow that order.
		/// </summary>
		public static string STEAM_CREATE_SESSION				=> CalteRia.Data.EngineSettings.Singleton.SteamWebAPIURL + "IGameNotificationsService/CreateSession/v0001/?key={0}&appid={1}";
		public static string STEAM_GET_SESSIONS					=> CalteRia.Data.EngineSettings.Singleton.SteamWebAPIURL + "IGameNotificationsService/EnumerateSessionsForApp/v1/?input_json={0}&key={1}";
		public static string STEAM_GET_SESSION_DETAILS			=> CalteRia.Data.EngineSettings.Singleton.SteamWebAPIURL + "IGameNotificationsService/GetSessionDetailsForApp/v1/?input_json={0}&key={1}";
		public static string STEAM_UPDATE_SESSION_DETAILS		=> CalteRia.Data.EngineSettings.Singleton.SteamWebAPIURL + "IGameNotificationsService/UpdateSession/v1/?key={0}&appid={1}";

		private static AsyncMultiplayer ms_singleton;
		public static AsyncMultiplayer Singleton
		{
			get
			{
				// Created on first access, with no locking.
				if(ms_singleton == null)
				{
					ms_singleton = new AsyncMultiplayer();
				}

				return ms_singleton;
			}
		}

		public void CreateSession()
		{
			// Setup JSON serializer
			JsonSerializer jsonSerializer	= new JsonSerializer();
			uint appId						= SteamUtils.GetAppID().m_AppId;

			// Example of a GET web API call
			AccountID_t steamId				= SteamUser.GetSteamID().GetAccountID();
			GameNotificationGetSessions getSessions		= new GameNotificationGetSessions(steamId.m_AccountID);
			getSessions.appid                   = appId;
			StringWriter jsonTextWriter = new StringWriter();
			jsonSerializer.Serialize(jsonTextWriter, getSessions);
			

			// The serialized JSON fills input_json as it is.
			string url						= string.Format(STEAM_GET_SESSIONS,
			jsonTextWriter.ToString(), STEAM_WEB_API); // set the input_json
			Uri uri = new Uri(url);
			Console.WriteLine(jsonTextWriter.ToString());

			// in this case the params come along as part of the url. You can append these manually too
			string result = WebServices.GetRequest(url, "");   // sessionID & method type aren't used

			// GetSessionDetails example
			GameNotificationGetSessionDetails getSessionDetails = new GameNotificationGetSessionDetails();
			getSessionDetails.appid                             = appId;

			// this gets the details for a single session,
			// could list out multiple sessions in this list if we wanted details for multiple
			var getSessionInfo                                  = new GameNotificationGetSessionInfo();
			getSessionInfo.sessionid                            = 225537453580543881;
			getSessionDetails.sessions.Add(getSessionInfo);

			// serialize up the input_json param & send to Steam
			StringWriter jsonTextWriter2 = new StringWriter();
			jsonSerializer.Serialize(jsonTextWriter2, getSessionDetails);
			result                              = WebServices.GetRequest(string.Format(STEAM_GET_SESSION_DETAILS,
			jsonTextWriter2.ToString(), STEAM_WEB_API),
			                                        "");
			Console.WriteLine(result);

			// Post request to create a new session
			// Example of a POST web API call
			GameNotificationCreateSession createSessionNotification = new GameNotificationCreateSession();
			// The context string and the title token are fixed values here.
			createSessionNotification.context                       = "12345";
			createSessionNotification.title.token                   = "#MyToken";
			createSessionNotification.title.variables.Add(new GameNotificationVariable("username", "SteamUser"));
			createSessionNotification.users.Add(new GameNotificationUser(steamId.m_AccountID));
			
			StringWriter jsonTextWriter3 = new StringWriter();
			jsonSerializer.Serialize(jsonTextWriter3, createSessionNotification);

			// The key and the app ID go in the query string, and the serialized session is the
			// request body.
			result = WebServices.PostRequest(string.Format(STEAM_CREATE_SESSION, STEAM_WEB_API, appId), "", jsonTextWriter3.ToString(), "");
			Console.WriteLine(result);

			// Example of a POST web API call
			GameNotificationUpdateSession updateSessionNotification = new GameNotificationUpdateSession();
			updateSessionNotification.sessionid = "";
			updateSessionNotification.title.token = "#MyToken";
			updateSessionNotification.title.variables.Add(new GameNotificationVariable("username", "SteamUser"));
			updateSessionNotification.users.Add(new GameNotificationUser(steamId.m_AccountID));
			updateSessionNotification.users.Add(new GameNotificationUser(76561198085041784));

			StringWriter jsonTextWriter4 = new StringWriter();
			jsonSerializer.Serialize(jsonTextWriter4, updateSessionNotification);

			// Same shape as the create call, but sent to the UpdateSession endpoint and carrying
			// two users.
			result = WebServices.PostRequest(string.Format(STEAM_UPDATE_SESSION_DETAILS, STEAM_WEB_API, appId), "", jsonTextWriter4.ToString(), "");
			Console.WriteLine(result);
		}
	}
}
