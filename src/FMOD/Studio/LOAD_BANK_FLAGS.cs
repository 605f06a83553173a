using System;

namespace FMOD.Studio
{
	[Flags]
	public enum LOAD_BANK_FLAGS : uint
    {
		NORMAL             = 0x00000000,    /* Standard behavior, the file data is no longer needed after the call returns. */
		/// <summary>
		/// With NONBLOCKING the call returns before loading ends. Poll the loading state until it
		/// reaches LOADED or ERROR.
		/// </summary>
		NONBLOCKING        = 0x00000001,    /* Studio::System::loadBankMemory returns after loading headers and allocating memory, use Studio::Bank::getLoadingState or Studio::System::getBankLoadState to check for load completion. */
		DECOMPRESS_SAMPLES = 0x00000002,    /* All sample data will be loaded. */
		UNENCRYPTED        = 0x00000004,    /* This bank is unencrypted and will not need to be decrypted. */
	};
}
