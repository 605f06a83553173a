namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.ShowReportPlayer" /> method; contains all options for showing a report player dialog.
	/// </summary>
	public struct ShowReportPlayerOptions
	{
		/// <summary>
		/// Local User ID of the user who requested reporting a player
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }
		/// <summary>
		/// The target user to report
		/// </summary>
		public EpicAccountId TargetUserId { get; set; }
	}
}
