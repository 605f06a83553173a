namespace FMOD.Studio
{
	public struct CPU_USAGE
	{
		/// <summary>
		/// Milliseconds per update, e.g. 2.5 out of a 16.7 ms frame at 60 fps.
		/// </summary>
		public float update; /* [out] Studio::System::update processing time (milliseconds) */
	}
}
