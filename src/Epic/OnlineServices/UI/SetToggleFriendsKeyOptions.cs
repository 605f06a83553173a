namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Input structure for the <see cref="UIInterface.SetToggleFriendsKey" /> method; contains all options for setting which key combination(s)
	/// should trigger showing and hiding the Social Overlay (when no dialog is visible).
	/// </summary>
	public struct SetToggleFriendsKeyOptions
	{
		/// <summary>
		/// Key(s) that should be held together to trigger the input action for toggling social overlay. KeyCombination.None is used to remove the toggle key combination.
		/// </summary>
		public KeyCombination KeyCombination { get; set; }
	}
}
