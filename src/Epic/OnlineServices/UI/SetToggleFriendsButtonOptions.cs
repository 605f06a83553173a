namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.SetToggleFriendsButton" /> method; contains all options for setting which button combination(s)
	/// should trigger showing and hiding the Social Overlay (when no dialog is visible).
	/// </summary>
	public struct SetToggleFriendsButtonOptions
	{
		/// <summary>
		/// Button(s) that should be held together in order to toggle the social overlay. InputStateButtonFlags.None is used to remove the toggle button combination.
		/// </summary>
		public InputStateButtonFlags ButtonCombination { get; set; }
	}
}
