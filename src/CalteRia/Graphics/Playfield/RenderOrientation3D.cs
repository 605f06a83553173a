namespace CalteRia.Graphics.Playfield
{
	/// <summary>
	/// Count is 2, the number of orientations. Add new orientations before it.
	/// </summary>
	public enum RenderOrientation3D
	{
		// ... Faces the screen
		Upright,

		// ... Faces downwards, aka paraller to the ground
		Flat,
		
		// ... Orientation for RenderOrientation3D enum.
		Count
	}
}
