/*
 * Native-layout data for a device-change event. Get turns its client-data pointer back into the
 * managed object through Helper and places it in the public info struct.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	/// <summary>
	/// Sequential layout with 8-byte packing fixes field order and alignment so native memory maps
	/// onto these fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AudioDevicesChangedCallbackInfoInternal : ICallbackInfoInternal, IGettable<AudioDevicesChangedCallbackInfo>
	{
		private IntPtr m_ClientData;
		public IntPtr ClientDataPointer => m_ClientData;

		public void Get(out AudioDevicesChangedCallbackInfo other)
		{
			other = default(AudioDevicesChangedCallbackInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}
}
