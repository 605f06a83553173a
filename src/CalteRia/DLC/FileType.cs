namespace CalteRia.DLC
{
	/// <summary>
	/// The core file type containing DLC stuff
	/// </summary>
	public enum FileType
	{
		Binary,

		Json,

		XNB,

		/// <summary>
		/// None is last (3), not 0, so a default value means Binary.
		/// </summary>
		None
	}
}
