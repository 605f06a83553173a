/*
 * Records an invite that has arrived, with its sender, invite ID and lobby ID, and stamps it with
 * the local time of arrival so callers can tell when it has lapsed.
 */
using System;

namespace CalteRia.System.Networking
{
	/// <summary>
	/// Contains the information about a invite we have received.
	/// </summary>
	public class NetworkInviteInfo
	{
		public NetworkUserInfo User { get; private set; }
		public string InviteID { get; private set; }
		public string LobbyID { get; private set; }

		public DateTime ReceivedTime { get; private set; }

		public string PlatformIcon
		{
			get
			{
				return User.PlatformIconName;
			}
		}

		/// <summary>
		/// The invite lapses strictly after 120 seconds of local wall-clock time: one received 120
		/// seconds ago is still valid, and one received 121 seconds ago has expired.
		/// </summary>
		public bool Expired
		{
			get
			{
				return (DateTime.Now - ReceivedTime).TotalSeconds > 120;
			}
		}

		public NetworkInviteInfo(NetworkUserInfo user, string inviteid, string lobbyid)
		{
			User = user;
			InviteID = inviteid;
			LobbyID = lobbyid;
			ReceivedTime = DateTime.Now;
		}
	}
}
