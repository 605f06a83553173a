/*
 * Event callback delegate taking the callback type, event handle and parameter pointer.
 */
using System;

namespace FMOD.Studio
{
	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);
}
