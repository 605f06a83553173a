namespace CalteRia.Graphics.Playfield
{
	/// <summary>
	/// Values follow declaration order, from 0 to 2.
	/// </summary>
	public enum RenderItemCategory
	{
		// ... Render will use the 3D "view"
		Render,

		// ... RenderFlat will use 2D, aka the editor view
		RenderFlat,

		/// <remarks>
		/// If an ISubLayer CAN render 3D information, but is partnered
		/// with a 2D index, the 2D index will use ShadowLayer to
		/// get the 3D data instead.
		/// </remarks>
		ShadowLayer
	}
}
