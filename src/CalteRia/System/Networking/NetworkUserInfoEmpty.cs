namespace CalteRia.Networking
{
	// Used for host to POSITIVELY REJECT connection locally.
	// Might also be used for network simulation at some point.
	public class NetworkUserInfoEmpty : NetworkUserInfo
	{
		public NetworkUserInfoEmpty(bool local)
			: base(local)
		{
		}

		/// <summary>
		/// Throws because this user stands for a rejected connection, which has no identity and
		/// cannot be invited.
		/// </summary>
		public override int GetUniqueID()
		{
			throw new global::System.NotSupportedException();
		}

		public override void Invite(string lobbyId)
		{
			throw new global::System.NotSupportedException();
		}
	}
}
