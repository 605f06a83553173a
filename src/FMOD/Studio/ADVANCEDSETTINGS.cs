using System;

namespace FMOD.Studio
{
	/// <summary>
	/// Field order is the native layout, so do not reorder or insert fields.
	/// </summary>
	public struct ADVANCEDSETTINGS
	{
		/// <summary>
		/// Fill in the marshaled size. Six ints plus one IntPtr make 28 bytes in a 32-bit process
		/// and 32 bytes in a 64-bit one, so never hard-code it.
		/// </summary>
		public int		cbsize;						/* [in] Size of this structure. */
		public int		commandqueuesize;			/* [in] Optional. Specify 0 to ignore. Command queue size for thread safe processing (in bytes). Default = 32kb. */
		public int		handleinitialsize;			/* [in] Optional. Specify 0 to ignore. Initial size to allocate for handles. This should be an upper estimate of the amount of handles needed to minimize reallocation. Default = 1024. */
		public int      studioupdateperiod;			/* [in] Optional. Specify 0 to ignore. How often to update the Studio engine when using Studio::System::update. When using lower latency audio buffer sizes the Studio engine should be updated more often than the audio engine (see System::getDSPBufferSize), use this value to do so. Default = same rate as mix engine. */
		public int		idlesampledatapoolsize;		/* [in] Optional. Specify 0 to ignore. The amount of memory Studio should keep around for re-use after all sample data has been freed e.g. when a bank is unloaded. Default = 256kb. */
		public int		streamingscheduledelay;		/* [in] Optional. Specify 0 to ignore. Delay in milliseconds from scheduling of stream data load to mix buffer being considered ready. Default = 2048ms */
		public IntPtr	encryptionkey;      		/* [in] Optional. Specify 0 to ignore. Encryption key used to encode encrypted banks. */
	}
}
