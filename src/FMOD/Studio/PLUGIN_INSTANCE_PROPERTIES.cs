using System;

namespace FMOD.Studio
{
	public struct PLUGIN_INSTANCE_PROPERTIES
	{
		/// <summary>
		/// Both fields are raw native pointers. The reader converts name to a string itself.
		/// </summary>
		public IntPtr name; /* [out] Plugin type name. */
		public IntPtr dsp; /* [out] The DSP created by a plugin instance. */
	}
}
