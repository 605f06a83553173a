/*
 * Represents an Epic Online Services user. The ProductUserId drives the display name and the
 * unique ID, presence Status drives Online, and invites go through the EOS lobby interface.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.UserInfo;
using CalteRia.Helper;

namespace CalteRia.Networking
{
	public class NetworkUserInfoEpic : NetworkUserInfo
	{
		private int _uniqueId		= 0;
		private ProductUserId _userID = null;

		public NetworkUserInfoEpic(bool local)
			: base(local)
		{
			Platform = Platforms.Epic;
		}

		public EpicAccountId EpicAccount { get; set; }

		/// <summary>The P2P socket the user talks on, once a connection was requested.</summary>
		public Epic.OnlineServices.P2P.SocketId? SocketId { get; set; }
		public string FriendID { get; set; } = "";
		public Status Status { get; set; }

		public override bool Online
		{
			get
			{
				return Status != Status.Offline;
			}
		}

		public ProductUserId UserID
		{
			get { return _userID; }
			set
			{
				// Assigning the same ID does nothing, so the caches survive. A new ID asks the
				// manager for its name, then clears the cached name and ID.
				if (_userID == value)
				{
					return;
				}

				_userID = value;
				NetworkManagerBase.Singleton.GetDisplayName(_userID, true);

				RefreshUniqueID();
			}
		}

		public override string DisplayName
		{
			get
			{
				// Built lazily from the manager's name plus the guest suffix; with no UserID it
				// stays empty.
				if (_displayName.Length == 0 && _userID != null)
				{
					_displayName = NetworkManagerBase.Singleton.GetDisplayName(_userID, true) + GetGuestIDDisplay();
				}
				return _displayName;
			}
		}

		public override void Invite(string lobbyId)
		{
			var options = new SendInviteOptions
			{
				LobbyId = lobbyId,
				LocalUserId = EpicHelper.LocalUserId,
				TargetUserId = UserID
			};

			EpicHelper.Interface.GetLobbyInterface().SendInvite(ref options, null, OnLobbyInviteSendFinished);
		}

		public override int GetUniqueID()
		{
			if (_refreshUniqueID)
			{
				// The hash of the product user ID string plus the guest enum value, so each guest
				// slot of one account gets a different ID; it stays cached until RefreshUniqueID
				// runs.
				_uniqueId = SyrirenMath.GetDeterministicHashCode(EpicHelper.GetProductUserID(_userID)) + (int)Guest;

				_refreshUniqueID = false;
			}

			return _uniqueId;
		}

		private void OnLobbyInviteSendFinished(ref SendInviteCallbackInfo data)
		{
			if (data.ResultCode != Result.Success)
			{
				_log.Error(string.Format("Failed to send invite. Error code: {0}", data.ResultCode));
			}
		}
	}
}
