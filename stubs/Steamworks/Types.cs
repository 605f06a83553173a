// Stand-in for the Steamworks.NET handle, result and enum types that the engine names.
using System;

namespace Steamworks
{
	public static class Constants
	{
		public const int STEAM_INPUT_MAX_COUNT = 16;
		public const int STEAM_INPUT_MAX_ORIGINS = 8;
	}

	/// <summary>
	/// Only three of Steam's results are named here, with the same numbers Steam gives them.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultFileNotFound = 9
	}

	public enum EPersonaState
	{
		k_EPersonaStateOffline = 0,
		k_EPersonaStateOnline = 1,
		k_EPersonaStateInvisible = 7
	}

	public enum EVoiceResult
	{
		k_EVoiceResultOK = 0,
		k_EVoiceResultNotRecording = 2,
		k_EVoiceResultNoData = 3
	}

	public enum ELeaderboardSortMethod
	{
		k_ELeaderboardSortMethodNone = 0,
		k_ELeaderboardSortMethodAscending = 1,
		k_ELeaderboardSortMethodDescending = 2
	}

	public enum ELeaderboardDisplayType
	{
		k_ELeaderboardDisplayTypeNone = 0,
		k_ELeaderboardDisplayTypeNumeric = 1,
		k_ELeaderboardDisplayTypeTimeSeconds = 2,
		k_ELeaderboardDisplayTypeTimeMilliSeconds = 3
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodNone = 0,
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
		k_ELeaderboardUploadScoreMethodForceUpdate = 2
	}

	public enum ESteamInputType
	{
		k_ESteamInputType_Unknown,
		k_ESteamInputType_SteamController,
		k_ESteamInputType_XBox360Controller,
		k_ESteamInputType_XBoxOneController,
		k_ESteamInputType_GenericGamepad,
		k_ESteamInputType_PS4Controller,
		k_ESteamInputType_AppleMFiController,
		k_ESteamInputType_AndroidController,
		k_ESteamInputType_SwitchJoyConPair,
		k_ESteamInputType_SwitchJoyConSingle,
		k_ESteamInputType_SwitchProController,
		k_ESteamInputType_MobileTouch,
		k_ESteamInputType_PS3Controller,
		k_ESteamInputType_PS5Controller,
		k_ESteamInputType_SteamDeckController
	}

	public enum EOverlayToStoreFlag
	{
		k_EOverlayToStoreFlag_None,
		k_EOverlayToStoreFlag_AddToCart,
		k_EOverlayToStoreFlag_AddToCartAndShow
	}

	/// <summary>
	/// Only two of Steam's friend flags are named here; 0x04 is the value Steam uses for immediate
	/// friends.
	/// </summary>
	[Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagNone = 0,
		k_EFriendFlagImmediate = 0x04
	}

	public enum EInputActionOrigin
	{
		k_EInputActionOrigin_None
	}

	/// <summary>A 64-bit Steam account id; its low 32 bits are the account number.</summary>
	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID(ulong id)
		{
			m_SteamID = id;
		}

		public AccountID_t GetAccountID()
		{
			return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF));
		}

		public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
		public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return !(a == b); }
		public bool Equals(CSteamID other) { return this == other; }
		public override bool Equals(object obj) { return obj is CSteamID other && this == other; }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct AccountID_t
	{
		public uint m_AccountID;
		public AccountID_t(uint value) { m_AccountID = value; }
		public override string ToString() { return m_AccountID.ToString(); }
	}

	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
		public override bool Equals(object obj) { return obj is AppId_t other && Equals(other); }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
		public override bool Equals(object obj) { return obj is SteamAPICall_t other && Equals(other); }
		public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
	}

	public struct UGCHandle_t : IEquatable<UGCHandle_t>
	{
		public static readonly UGCHandle_t Invalid = new UGCHandle_t(0xffffffffffffffff);
		public ulong m_UGCHandle;
		public UGCHandle_t(ulong value) { m_UGCHandle = value; }
		public static bool operator ==(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle == b.m_UGCHandle; }
		public static bool operator !=(UGCHandle_t a, UGCHandle_t b) { return !(a == b); }
		public bool Equals(UGCHandle_t other) { return this == other; }
		public override bool Equals(object obj) { return obj is UGCHandle_t other && this == other; }
		public override int GetHashCode() { return m_UGCHandle.GetHashCode(); }
		public override string ToString() { return m_UGCHandle.ToString(); }
	}

	public struct HAuthTicket
	{
		public uint m_HAuthTicket;
		public HAuthTicket(uint value) { m_HAuthTicket = value; }
	}

	public struct SteamNetworkingIdentity
	{
		public string GenericString;

		public bool SetGenericString(string value)
		{
			GenericString = value;
			return value != null && value.Length < 32;
		}
	}

	public struct InputHandle_t : IEquatable<InputHandle_t>
	{
		public ulong m_InputHandle;
		public InputHandle_t(ulong value) { m_InputHandle = value; }
		public static explicit operator InputHandle_t(ulong value) { return new InputHandle_t(value); }
		public static explicit operator ulong(InputHandle_t handle) { return handle.m_InputHandle; }
		public static bool operator ==(InputHandle_t a, InputHandle_t b) { return a.m_InputHandle == b.m_InputHandle; }
		public static bool operator !=(InputHandle_t a, InputHandle_t b) { return !(a == b); }
		public bool Equals(InputHandle_t other) { return this == other; }
		public override bool Equals(object obj) { return obj is InputHandle_t other && this == other; }
		public override int GetHashCode() { return m_InputHandle.GetHashCode(); }
	}

	public struct InputActionSetHandle_t
	{
		public ulong m_InputActionSetHandle;
		public InputActionSetHandle_t(ulong value) { m_InputActionSetHandle = value; }
		public static explicit operator InputActionSetHandle_t(ulong value) { return new InputActionSetHandle_t(value); }
		public static explicit operator ulong(InputActionSetHandle_t handle) { return handle.m_InputActionSetHandle; }
	}

	public struct InputDigitalActionHandle_t
	{
		public ulong m_InputDigitalActionHandle;
		public InputDigitalActionHandle_t(ulong value) { m_InputDigitalActionHandle = value; }
		public static explicit operator InputDigitalActionHandle_t(ulong value) { return new InputDigitalActionHandle_t(value); }
		public static explicit operator ulong(InputDigitalActionHandle_t handle) { return handle.m_InputDigitalActionHandle; }
	}

	public struct InputAnalogActionHandle_t
	{
		public ulong m_InputAnalogActionHandle;
		public InputAnalogActionHandle_t(ulong value) { m_InputAnalogActionHandle = value; }
		public static explicit operator InputAnalogActionHandle_t(ulong value) { return new InputAnalogActionHandle_t(value); }
		public static explicit operator ulong(InputAnalogActionHandle_t handle) { return handle.m_InputAnalogActionHandle; }
	}

	public struct InputDigitalActionData_t
	{
		public byte bState;
		public byte bActive;
	}

	public struct InputAnalogActionData_t
	{
		public int eMode;
		public float x;
		public float y;
		public byte bActive;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
		public UGCHandle_t m_hUGC;
	}

	// Call results and callbacks.
	public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
	/// <summary>The entries handle is the call that downloaded them, as the engine reads it.</summary>
	public struct LeaderboardScoresDownloaded_t { public SteamLeaderboard_t m_hSteamLeaderboard; public SteamAPICall_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
	public struct LeaderboardScoreUploaded_t { public byte m_bSuccess; public SteamLeaderboard_t m_hSteamLeaderboard; public int m_nScore; public byte m_bScoreChanged; public int m_nGlobalRankNew; public int m_nGlobalRankPrevious; }
	public struct LeaderboardUGCSet_t { public EResult m_eResult; public SteamLeaderboard_t m_hSteamLeaderboard; }
	public struct RemoteStorageFileShareResult_t { public EResult m_eResult; public UGCHandle_t m_hFile; public string m_rgchFilename; }
	public struct RemoteStorageDownloadUGCResult_t { public EResult m_eResult; public UGCHandle_t m_hFile; public int m_nSizeInBytes; public string m_pchFileName; }
	public struct EncryptedAppTicketResponse_t { public EResult m_eResult; }
	public struct GetAuthSessionTicketResponse_t { public HAuthTicket m_hAuthTicket; public EResult m_eResult; }
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t { public ulong m_nGameID; public bool m_bGroupAchievement; public string m_rgchAchievementName; public uint m_nCurProgress; public uint m_nMaxProgress; }
	public struct SteamInputDeviceConnected_t { public InputHandle_t m_ulConnectedDeviceHandle; }
}

