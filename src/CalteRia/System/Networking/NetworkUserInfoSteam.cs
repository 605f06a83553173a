/*
 * Represents a Steam user built from a CSteamID. The persona name is read once, at construction,
 * and rich presence supplies the lobby ID.
 */
using Steamworks;

namespace CalteRia.Networking
{
	public class NetworkUserInfoSteam : NetworkUserInfo
	{
		private CSteamID _steamId = (CSteamID)0;
		private string _personaName = "";
		public CSteamID SteamLobbyID { get; set; } = (CSteamID)0;

		public NetworkUserInfoSteam(CSteamID steamId)
			: base(false)
		{
			Platform	= Platforms.Steam;
			_steamId	= steamId;
			_personaName = SteamFriends.GetFriendPersonaName(_steamId);

			RefreshRichPresence();
		}

		public CSteamID SteamID
		{
			get
			{
				return _steamId;
			}
		}

		public override string DisplayName
		{
			get
			{
				if (_displayName.Length == 0)
				{
					// Uses the name captured in the constructor, so a later persona name change
					// does not appear here.
					_displayName = _personaName + GetGuestIDDisplay();
				}
				return _displayName;
			}
		}

		public override bool Online
		{
			get
			{
				EPersonaState state = SteamFriends.GetFriendPersonaState(_steamId);

				return state != EPersonaState.k_EPersonaStateInvisible &&
					   state != EPersonaState.k_EPersonaStateOffline;
			}
		}

		public void RefreshRichPresence()
		{
			string lobbyID = SteamFriends.GetFriendRichPresence(SteamID, "LOBBY_ID");
			// An empty or missing LOBBY_ID value leaves the previous LobbyID in place rather than
			// clearing it.
			if (!string.IsNullOrEmpty(lobbyID))
			{
				LobbyID = lobbyID;
			}
		}

		public override int GetUniqueID()
		{
			throw new global::System.NotSupportedException();
		}

		public override void Invite(string lobbyId)
		{
			SteamHelper.InviteToGame(_steamId);
		}
	}
}
