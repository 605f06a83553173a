// Stand-in for the Steamworks.NET interfaces the engine calls (user, friends, utils, user stats
// with leaderboards, remote storage, apps, Steam Input), answering for one local user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
	public static class SteamUser
	{
		/// <summary>The local user: an individual account in the public universe, account number 1.</summary>
		internal static readonly CSteamID LocalUser = new CSteamID(0x0110000100000001UL);
		static uint _nextTicket;

		public static CSteamID GetSteamID()
		{
			return LocalUser;
		}

		/// <summary>
		/// Always true in this stub, unlike Steam, which answers false while the client is not
		/// logged on.
		/// </summary>
		public static bool BLoggedOn()
		{
			return true;
		}

		/// <summary>Writes a ticket naming the local user and the identity it is meant for.</summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket, ref SteamNetworkingIdentity pSteamNetworkingIdentity)
		{
			var ticket = new HAuthTicket(++_nextTicket);
			// The ticket here is readable text, unlike the opaque binary ticket Steam writes. A
			// buffer too small for it gets nothing and a failed response.
			byte[] data = Encoding.UTF8.GetBytes($"{LocalUser.m_SteamID}:{pSteamNetworkingIdentity.GenericString}:{ticket.m_HAuthTicket}");
			pcbTicket = 0;
			if (pTicket != null && data.Length <= cbMaxTicket)
			{
				Buffer.BlockCopy(data, 0, pTicket, 0, data.Length);
				pcbTicket = (uint)data.Length;
			}
			SteamAPI.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = ticket, m_eResult = pcbTicket > 0 ? EResult.k_EResultOK : EResult.k_EResultFail });
			return ticket;
		}

		/// <summary>No encrypted app ticket was ever requested from this client, so there is none to copy.</summary>
		public static bool GetEncryptedAppTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return false;
		}

		/// <summary>No microphone is recorded.</summary>
		public static EVoiceResult GetAvailableVoice(out uint pcbCompressed)
		{
			pcbCompressed = 0;
			return EVoiceResult.k_EVoiceResultNotRecording;
		}

		public static EVoiceResult GetVoice(bool bWantCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten)
		{
			nBytesWritten = 0;
			return EVoiceResult.k_EVoiceResultNotRecording;
		}
	}

	public static class SteamFriends
	{
		static readonly Dictionary<string, string> _richPresence = new Dictionary<string, string>();

		public static string GetPersonaName()
		{
			// The operating system's user name, unlike Steam, which gives the account's persona
			// name.
			return Environment.UserName;
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			return steamIDFriend == SteamUser.LocalUser ? GetPersonaName() : "[unknown]";
		}

		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
		{
			return steamIDFriend == SteamUser.LocalUser ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			if (string.IsNullOrEmpty(pchValue))
				_richPresence.Remove(pchKey);
			else
				_richPresence[pchKey] = pchValue;
			// Always true in this stub. Steam refuses keys or values over its length limits, and
			// keys beyond its count limit.
			return true;
		}

		public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
		{
			return steamIDFriend == SteamUser.LocalUser && _richPresence.TryGetValue(pchKey, out string value) ? value : "";
		}

		/// <summary>There is no overlay to show.</summary>
		public static void ActivateGameOverlay(string pchDialog)
		{
		}

		/// <summary>There is no overlay, so no store page opens.</summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
		{
		}

		/// <summary>The local user has no friends here, so there is nobody to invite.</summary>
		public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
		{
			return false;
		}

		/// <summary>The stand-in's user has no friends.</summary>
		public static int GetFriendCount(EFriendFlags iFriendFlags)
		{
			return 0;
		}

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
		{
			// Throws for every index in this stub, unlike Steam, which gives an invalid id for an
			// index out of range.
			throw new ArgumentOutOfRangeException(nameof(iFriend));
		}
	}

	public static class SteamUtils
	{
		/// <summary>The app id from steam_appid.txt in the working directory, as a client started outside Steam reads it; 0 without one.</summary>
		public static AppId_t GetAppID()
		{
			if (File.Exists("steam_appid.txt") && uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out uint appId))
				return new AppId_t(appId);
			return new AppId_t(0);
		}
	}

	public static class SteamUserStats
	{
		class Board
		{
			public string Name;
			public ELeaderboardSortMethod Sort;
			public List<LeaderboardEntry_t> Entries = new List<LeaderboardEntry_t>();
		}

		static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
		static readonly List<string> _unstoredAchievements = new List<string>();
		static readonly List<Board> _boards = new List<Board>();
		static readonly Dictionary<SteamAPICall_t, LeaderboardEntry_t[]> _downloads = new Dictionary<SteamAPICall_t, LeaderboardEntry_t[]>();

		public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
		{
			return SteamAPI.Complete(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = steamIDUser });
		}

		static string AchievementsFile => Path.Combine(SteamAPI.DataFolder, "achievements.txt");

		/// <summary>The achievements unlocked before, one name a line.</summary>
		internal static void LoadAchievements()
		{
			_achievements.Clear();
			_unstoredAchievements.Clear();
			if (File.Exists(AchievementsFile))
			{
				foreach (string name in File.ReadAllLines(AchievementsFile).Where(line => line.Length > 0))
					_achievements[name] = true;
			}
		}

		static void KeepAchievements()
		{
			Directory.CreateDirectory(SteamAPI.DataFolder);
			File.WriteAllLines(AchievementsFile, _achievements.Where(a => a.Value).Select(a => a.Key));
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			// True even for a name that was never defined, unlike Steam, which answers false for
			// an unknown achievement.
			_achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (!_achievements.TryGetValue(pchName, out bool achieved) || !achieved)
				_unstoredAchievements.Add(pchName);
			_achievements[pchName] = true;
			// Written to disk at once in this stub. Steam keeps the change local until StoreStats
			// sends it.
			KeepAchievements();
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (bAchievementsToo)
			{
				_achievements.Clear();
				_unstoredAchievements.Clear();
				KeepAchievements();
			}
			return true;
		}

		public static bool StoreStats()
		{
			ulong gameId = SteamUtils.GetAppID().m_AppId;
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = gameId, m_eResult = EResult.k_EResultOK });
			foreach (string name in _unstoredAchievements)
				SteamAPI.Post(new UserAchievementStored_t { m_nGameID = gameId, m_rgchAchievementName = name });
			_unstoredAchievements.Clear();
			return true;
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			int index = _boards.FindIndex(b => b.Name == pchLeaderboardName);
			if (index < 0)
			{
				_boards.Add(new Board { Name = pchLeaderboardName, Sort = eLeaderboardSortMethod });
				index = _boards.Count - 1;
			}
			return SteamAPI.Complete(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1), m_bLeaderboardFound = 1 });
		}

		static Board GetBoard(SteamLeaderboard_t leaderboard)
		{
			ulong index = leaderboard.m_SteamLeaderboard - 1;
			return index < (ulong)_boards.Count ? _boards[(int)index] : null;
		}

		static bool IsBetter(Board board, int score, int than)
		{
			return board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;
		}

		static void Rank(Board board)
		{
			var sorted = board.Entries.OrderBy(e => board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? e.m_nScore : -e.m_nScore).ToList();
			for (int i = 0; i < sorted.Count; i++)
			{
				LeaderboardEntry_t entry = sorted[i];
				entry.m_nGlobalRank = i + 1;
				sorted[i] = entry;
			}
			board.Entries = sorted;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			Board board = GetBoard(hSteamLeaderboard);
			if (board == null)
				return SteamAPI.Complete(new LeaderboardScoreUploaded_t { m_bSuccess = 0, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore });

			int existing = board.Entries.FindIndex(e => e.m_steamIDUser == SteamUser.LocalUser);
			int previousRank = existing >= 0 ? board.Entries[existing].m_nGlobalRank : 0;
			bool changed = existing < 0 || eLeaderboardUploadScoreMethod != ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest
				|| IsBetter(board, nScore, board.Entries[existing].m_nScore);
			if (changed)
			{
				var entry = new LeaderboardEntry_t { m_steamIDUser = SteamUser.LocalUser, m_nScore = nScore, m_cDetails = cScoreDetailsCount, m_hUGC = UGCHandle_t.Invalid };
				if (existing >= 0)
					board.Entries[existing] = entry;
				else
					board.Entries.Add(entry);
				Rank(board);
			}
			int newRank = board.Entries.First(e => e.m_steamIDUser == SteamUser.LocalUser).m_nGlobalRank;
			return SteamAPI.Complete(new LeaderboardScoreUploaded_t
			{
				m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore,
				m_bScoreChanged = (byte)(changed ? 1 : 0), m_nGlobalRankNew = newRank, m_nGlobalRankPrevious = previousRank
			});
		}

		/// <summary>Ranks nRangeStart..nRangeEnd (1-based), or offsets from the local user's rank, or the local user alone for friends.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Board board = GetBoard(hSteamLeaderboard);
			IEnumerable<LeaderboardEntry_t> entries = Enumerable.Empty<LeaderboardEntry_t>();
			if (board != null)
			{
				switch (eLeaderboardDataRequest)
				{
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
						entries = board.Entries.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd);
						break;
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
						int own = board.Entries.FindIndex(e => e.m_steamIDUser == SteamUser.LocalUser);
						if (own >= 0)
							entries = board.Entries.Where(e => e.m_nGlobalRank >= own + 1 + nRangeStart && e.m_nGlobalRank <= own + 1 + nRangeEnd);
						break;
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
						entries = board.Entries.Where(e => e.m_steamIDUser == SteamUser.LocalUser);
						break;
				}
			}

			LeaderboardEntry_t[] downloaded = entries.ToArray();
			return SteamAPI.Complete(call =>
			{
				_downloads[call] = downloaded;
				return new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = call, m_cEntryCount = downloaded.Length };
			});
		}

		public static bool GetDownloadedLeaderboardEntry(SteamAPICall_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default;
			if (!_downloads.TryGetValue(hSteamLeaderboardEntries, out LeaderboardEntry_t[] entries) || index < 0 || index >= entries.Length)
				return false;
			// pDetails is never filled in this stub, unlike Steam, which copies up to cDetailsMax
			// details of the entry into it.
			pLeaderboardEntry = entries[index];
			return true;
		}

		public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
		{
			Board board = GetBoard(hSteamLeaderboard);
			int own = board == null ? -1 : board.Entries.FindIndex(e => e.m_steamIDUser == SteamUser.LocalUser);
			if (own < 0)
				return SteamAPI.Complete(new LeaderboardUGCSet_t { m_eResult = EResult.k_EResultFail, m_hSteamLeaderboard = hSteamLeaderboard });
			LeaderboardEntry_t entry = board.Entries[own];
			entry.m_hUGC = hUGC;
			board.Entries[own] = entry;
			return SteamAPI.Complete(new LeaderboardUGCSet_t { m_eResult = EResult.k_EResultOK, m_hSteamLeaderboard = hSteamLeaderboard });
		}
	}

	/// <summary>The Steam Cloud: files of the local user, and the shared copies that UGC handles name.</summary>
	public static class SteamRemoteStorage
	{
		static readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
		static readonly Dictionary<ulong, KeyValuePair<string, byte[]>> _shared = new Dictionary<ulong, KeyValuePair<string, byte[]>>();

		static string RemoteFolder => Path.Combine(SteamAPI.DataFolder, "remote");

		/// <summary>The cloud files kept on disk, by their names within the remote folder.</summary>
		internal static void Load()
		{
			_files.Clear();
			if (!Directory.Exists(RemoteFolder))
				return;
			foreach (string file in Directory.GetFiles(RemoteFolder, "*", SearchOption.AllDirectories))
				_files[Path.GetRelativePath(RemoteFolder, file).Replace(Path.DirectorySeparatorChar, '/')] = File.ReadAllBytes(file);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (pvData == null || cubData < 0 || cubData > pvData.Length)
				return false;
			_files[pchFile] = pvData.Take(cubData).ToArray();
			string path = Path.Combine(RemoteFolder, pchFile);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, _files[pchFile]);
			return true;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!_files.TryGetValue(pchFile, out byte[] data))
				return 0;
			int count = Math.Min(Math.Min(cubDataToRead, data.Length), pvData.Length);
			Buffer.BlockCopy(data, 0, pvData, 0, count);
			return count;
		}

		public static bool FileExists(string pchFile)
		{
			return _files.ContainsKey(pchFile);
		}

		public static int GetFileSize(string pchFile)
		{
			return _files.TryGetValue(pchFile, out byte[] data) ? data.Length : 0;
		}

		public static bool FileDelete(string pchFile)
		{
			if (!_files.Remove(pchFile))
				return false;
			File.Delete(Path.Combine(RemoteFolder, pchFile));
			return true;
		}

		public static SteamAPICall_t FileShare(string pchFile)
		{
			if (!_files.TryGetValue(pchFile, out byte[] data))
				return SteamAPI.Complete(new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = UGCHandle_t.Invalid, m_rgchFilename = pchFile });
			var handle = new UGCHandle_t((ulong)_shared.Count + 1);
			_shared[handle.m_UGCHandle] = new KeyValuePair<string, byte[]>(pchFile, data);
			return SteamAPI.Complete(new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultOK, m_hFile = handle, m_rgchFilename = pchFile });
		}

		public static SteamAPICall_t UGCDownloadToLocation(UGCHandle_t hContent, string pchLocation, uint unPriority)
		{
			if (!_shared.TryGetValue(hContent.m_UGCHandle, out KeyValuePair<string, byte[]> file))
				return SteamAPI.Complete(new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = hContent });
			string folder = Path.GetDirectoryName(pchLocation);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			File.WriteAllBytes(pchLocation, file.Value);
			return SteamAPI.Complete(new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultOK, m_hFile = hContent, m_nSizeInBytes = file.Value.Length, m_pchFileName = file.Key });
		}
	}

	public static class SteamApps
	{
		static readonly HashSet<uint> _owned = new HashSet<uint>();

		/// <summary>Only a test's own call makes the local user own an app or DLC.</summary>
		public static void GrantOwnershipForTest(AppId_t appID)
		{
			_owned.Add(appID.m_AppId);
		}

		public static bool BIsSubscribedApp(AppId_t appID)
		{
			return _owned.Contains(appID.m_AppId);
		}

		public static bool BIsDlcInstalled(AppId_t appID)
		{
			return _owned.Contains(appID.m_AppId);
		}

		/// <summary>Nothing is being downloaded.</summary>
		/// <summary>Nothing is downloaded here: an owned content counts as installed already.</summary>
		public static void InstallDLC(AppId_t nAppID)
		{
		}

		public static bool GetDlcDownloadProgress(AppId_t nAppID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			punBytesDownloaded = 0;
			punBytesTotal = 0;
			return false;
		}
	}

	/// <summary>Steam Input with no controller connected to it (game pads are read through MonoGame).</summary>
	public static class SteamInput
	{
		static readonly Dictionary<string, ulong> _actionHandles = new Dictionary<string, ulong>();
		static bool _initialized;

		static ulong HandleOf(string name)
		{
			if (!_actionHandles.TryGetValue(name, out ulong handle))
			{
				handle = (ulong)_actionHandles.Count + 1;
				_actionHandles[name] = handle;
			}
			return handle;
		}

		public static bool Init(bool bExplicitlyCallRunFrame)
		{
			_initialized = true;
			return true;
		}

		public static void EnableDeviceCallbacks()
		{
		}

		public static void RunFrame(bool bReservedValue = true)
		{
		}

		public static int GetConnectedControllers(InputHandle_t[] handlesOut)
		{
			return 0;
		}

		public static InputActionSetHandle_t GetActionSetHandle(string pszActionSetName)
		{
			return new InputActionSetHandle_t(_initialized ? HandleOf("set:" + pszActionSetName) : 0);
		}

		public static InputDigitalActionHandle_t GetDigitalActionHandle(string pszActionName)
		{
			return new InputDigitalActionHandle_t(_initialized ? HandleOf("digital:" + pszActionName) : 0);
		}

		public static InputAnalogActionHandle_t GetAnalogActionHandle(string pszActionName)
		{
			return new InputAnalogActionHandle_t(_initialized ? HandleOf("analog:" + pszActionName) : 0);
		}

		public static void ActivateActionSet(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle)
		{
		}

		public static InputDigitalActionData_t GetDigitalActionData(InputHandle_t inputHandle, InputDigitalActionHandle_t digitalActionHandle)
		{
			return default;
		}

		public static InputAnalogActionData_t GetAnalogActionData(InputHandle_t inputHandle, InputAnalogActionHandle_t analogActionHandle)
		{
			return default;
		}

		public static int GetDigitalActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputDigitalActionHandle_t digitalActionHandle, EInputActionOrigin[] originsOut)
		{
			return 0;
		}

		public static int GetAnalogActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputAnalogActionHandle_t analogActionHandle, EInputActionOrigin[] originsOut)
		{
			return 0;
		}

		public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle)
		{
			return ESteamInputType.k_ESteamInputType_Unknown;
		}

		public static void TriggerVibration(InputHandle_t inputHandle, ushort usLeftSpeed, ushort usRightSpeed)
		{
		}
	}
}
