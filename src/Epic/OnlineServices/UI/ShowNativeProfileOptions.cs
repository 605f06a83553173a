namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.ShowNativeProfile" /> method; contains all options for showing a native user profile.
	/// </summary>
	public struct ShowNativeProfileOptions
	{
		/// <summary>
		/// Local User ID of the user who receive the result of this action.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }
		/// <summary>
		/// Epic Account ID of the user whose native profile we should view.
		/// </summary>
		public EpicAccountId TargetUserId { get; set; }
	}
}
