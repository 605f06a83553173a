namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.SetDisplayPreference" /> method; contains all options for setting a display preference.
	/// </summary>
	public struct SetDisplayPreferenceOptions
	{
		/// <summary>
		/// Preferred notification location
		/// </summary>
		public NotificationLocation NotificationLocation { get; set; }
	}
}
