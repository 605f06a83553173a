namespace CalteRia.Cutscenes
{
	/// <summary>
	/// The type of screen fade to apply.
	/// </summary>
	public enum FadeType
	{
		/// <summary>
		/// The screen will fade in from transparent to the fade color.
		/// </summary>
		In,
		
		/// <summary>
		/// The screen will fade out from full color to be transparent.
		/// </summary>
		Out
	}
}
