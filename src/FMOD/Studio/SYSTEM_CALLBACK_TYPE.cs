using System;

namespace FMOD.Studio
{
    [Flags]
    public enum SYSTEM_CALLBACK_TYPE : uint
    {
        PREUPDATE               = 0x00000001,   /* Called at start of Studio::System::update, from the main thread. commanddata is NULL. */
        POSTUPDATE              = 0x00000002,   /* Called at end of Studio::System::update, from the main thread. commanddata is NULL. */
        BANK_UNLOAD             = 0x00000004,   /* Called when each bank is unloaded. commanddata is the loaded bank's Studio::Bank handle. */
        LIVEUPDATE_CONNECTED    = 0x00000008,   /* Called from Studio::System::update when the connection to the FMOD Studio Tool has been made. */
        LIVEUPDATE_DISCONNECTED = 0x00000010,   /* Called from Studio::System::update when the connection to the FMOD Studio Tol has been lost. */
        /// <summary>
        /// ALL sets every bit of the uint, so it also covers types added later. A narrower mask
        /// such as PREUPDATE | POSTUPDATE is 0x3.
        /// </summary>
        ALL = 0xFFFFFFFF,   /* Pass this mask to Studio::System::setCallback to receive all callback types. */
    }
}
