using System;

namespace FMOD.Studio
{
	/// <summary>
	/// Passed to programmer sound callbacks. Field order is the native layout.
	/// </summary>
	public struct PROGRAMMER_SOUND_PROPERTIES
	{
		public StringWrapper name;  /* [in/out] Name of the sound to be played. */
		public IntPtr sound; /* [out] Sound created by the programmer callback or null if the callback returned an error. */
		public int subsoundIndex; /* [out] The subsound index to be played. Use FMOD_STUDIO_PARAMETER_READONLY.*/
	}
}
