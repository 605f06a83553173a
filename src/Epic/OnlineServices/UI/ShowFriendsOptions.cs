namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.ShowFriends" /> method; contains all options for showing the friends overlay.
	/// </summary>
	public struct ShowFriendsOptions
	{
		/// <summary>
		/// Local User ID of the user who requested this action
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }
	}
}
