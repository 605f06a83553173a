namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.ShowBlockPlayer" /> method; contains all options for showing a block player dialog.
	/// </summary>
	public struct ShowBlockPlayerOptions
	{
		/// <summary>
		/// Local User ID of the user who receive the result of this action.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }
		/// <summary>
		/// The target user to block
		/// </summary>
		public EpicAccountId TargetUserId { get; set; }
	}
}
