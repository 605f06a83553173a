/*
 * Command replay callback that returns a loaded bank handle through its out parameter.
 */
using System;

namespace FMOD.Studio
{
    public delegate RESULT COMMANDREPLAY_LOAD_BANK_CALLBACK(IntPtr replay, int commandindex, GUID bankguid, IntPtr bankfilename, LOAD_BANK_FLAGS flags, out IntPtr bank, IntPtr userdata);
}
