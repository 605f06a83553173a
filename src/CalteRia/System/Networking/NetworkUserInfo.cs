/*
 * Holds the per-user networking state shared by every platform: local or guest status, platform,
 * channel, lobby, ping and a timeout counter. Subclasses supply DisplayName and GetUniqueID,
 * keeping their results in the protected _displayName cache and using the _refreshUniqueID flag to
 * know when to recompute. RefreshUniqueID clears both whenever the guest slot changes.
 * CroppedDisplayName and Lobby read through those overrides and through
 * NetworkManagerBase.Singleton. Callers advance the timeout with Tick and zero it with
 * ResetTimeout.
 */
using NLog;
using System;

namespace CalteRia.Networking
{
	public abstract class NetworkUserInfo
	{
		protected static NLog.Logger _log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Main marks the primary user; any other value makes IsGuest true.
		/// </summary>
		private	GuestID _guestID		= GuestID.Main;
		protected bool _refreshUniqueID	= true;
		protected string _displayName	= "";
		private string _croppedDisplayName	= "";
		private string _lobbyID				= "";
		private Platforms _platform;
		/// <summary>
		/// Holds the channel for a remote user until it is set; a local user ignores it and reports
		/// the manager's channel.
		/// </summary>
		private byte _channel = 255;
		private float _timeoutTimer = 0f;
		private const float TIMEOUT_DURATION = 15f;

		public NetworkUserInfo(bool local)
		{
			// A local user counts as P2P-connected from the start, while remote users start
			// unconnected.
			IsLocal		= local;
			P2PConnected = local;
		}

		public abstract int GetUniqueID();

		public bool CanKick
		{
			get
			{
				return !IsLocal && NetworkManagerBase.Singleton.IsHost;
			}
		}

		public virtual DateTime LastLobbySearch { get; set; } = DateTime.Now;

		public Platforms Platform
		{
			get
			{
				// The local user always reports Steam here, whatever value was stored through the
				// setter.
				if(IsLocal)
				{
					return Platforms.Steam;
				}

				return _platform;
			}
			set
			{
				_platform = value;
			}
		}

		public string PlatformIconName
		{
			get
			{
				return PlatformsExtraInfo.GetPlatformIcon(Platform);
			}
		}

		public bool IsLocal { get; private set; }
		public float LastPlayerUpdate { get; set; } = 0.0f;

		public bool IsGuest
		{
			get { return Guest != GuestID.Main; }
		}

		public bool P2PConnected { get; set; }
		public bool UsingNetworkRelay { get; set; }

		public bool NeedsSync { get; set; }

		/// <summary>The last round trip to this user measured by PacketPing, in milliseconds; -1 before any.</summary>
		public int Ping { get; set; } = -1;

		public abstract void Invite(string lobbyId);

		public byte Channel
		{
			get
			{
				if(IsLocal)
				{
					return NetworkManagerBase.Singleton.Channel;
				}

				return _channel;
			}
			set
			{
				_channel = value;
			}
		}

		public GuestID Guest
		{
			get
			{
				return _guestID;
			}
			set
			{
				_guestID		= value;
				RefreshUniqueID();
			}
		}

		public virtual bool Online
		{
			get
			{
				// Temp: Always assume the user is online.
				return true;
			}
		}

		public string LobbyID
		{
			get { return _lobbyID; }
			set
			{
				// Only a real change does any work, so assigning the same lobby ID again enqueues
				// nothing.
				if(value != _lobbyID)
				{
					_lobbyID = value;

					// Fetch info on the game without joining it:
					if(!string.IsNullOrEmpty(_lobbyID) && NetworkManagerBase.Singleton.ShouldUdpateFriendLobby(this))
					{
						NetworkManagerBase.Singleton.EnqueueFetchFriendLobby(_lobbyID, false);
					}
				}
			}
		}

		public virtual string DisplayName
		{
			get
			{
				return "";
			}
		}

		public string CroppedDisplayName
		{
			get
			{
				const int MAX_CHARACTER_ALLOWED = 16;

				// Names shorter than 16 characters are returned untouched; a name of exactly 16 is
				// still cropped.
				if(DisplayName.Length < MAX_CHARACTER_ALLOWED)
				{
					return DisplayName;
				}

				// Lazy init:
				if(string.IsNullOrEmpty(_croppedDisplayName))
				{
					// Guests keep 5 trailing characters, which covers a 3-character suffix such as
					// (2) plus two more. For example, a 20-character non-guest name keeps its
					// first 10 characters, then "...", then its last 3, for 16 in total; a guest
					// name keeps 8 + 3 + 5.
					int nbCharsKeptAtEnd	= IsGuest ? 5 : 3;
					string displayName		= DisplayName;

					string start = displayName.Substring(0, MAX_CHARACTER_ALLOWED - 3 - nbCharsKeptAtEnd);
					string end = displayName.Substring(displayName.Length - nbCharsKeptAtEnd);

					_croppedDisplayName = start + "..." + end;
				}

				return _croppedDisplayName;
			}
		}

		public LobbyInfo Lobby
		{
			get
			{
				// Would be nice if we could provide a direct lookup from NetworkUserInfo:
				return NetworkManagerBase.Singleton.GetFriendLobby(LobbyID);
			}
		}

		public float TimeoutTimer => _timeoutTimer;
		public bool IsTimedOut => _timeoutTimer >= TIMEOUT_DURATION;

		protected void RefreshUniqueID()
		{
			// Emptying both name caches makes the next DisplayName and CroppedDisplayName rebuild
			// them with the new guest suffix.
			_displayName	= "";
			_croppedDisplayName = "";
			_refreshUniqueID = true;
		}

		public void ResetTimeout()
		{
			_timeoutTimer = 0f;
		}

		public void Tick(float deltaTime)
		{
			_timeoutTimer += deltaTime;
		}

		protected string GetGuestIDDisplay()
		{
			switch(Guest)
			{
				case GuestID.One:
					return "(1)";
				case GuestID.Two:
					return "(2)";
				case GuestID.Three:
					return "(3)";
				case GuestID.Four:
					return "(4)";
				case GuestID.Five:
					return "(5)";
				default:
					return "";
			}
		}

		public string GetDebugDisplayName()
		{
			return DisplayName;
		}
	}
}
