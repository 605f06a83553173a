namespace FMOD.Studio
{
	public struct TIMELINE_MARKER_PROPERTIES
	{
		public StringWrapper name;             /* [out] Name of the marker. */
        /// <summary>
        /// Milliseconds held in an int, so 90 seconds is 90000.
        /// </summary>
        public int position;                /* [out] Position of the marker in milliseconds. */
	}
}
