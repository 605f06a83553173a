/*
 * Studio system callback delegate receiving the system, callback type, command data and user data.
 */
using System;

namespace FMOD.Studio
{
	public delegate RESULT SYSTEM_CALLBACK(
		IntPtr system, 
		SYSTEM_CALLBACK_TYPE type, 
		IntPtr commanddata, 
		IntPtr userdata
	);
}
