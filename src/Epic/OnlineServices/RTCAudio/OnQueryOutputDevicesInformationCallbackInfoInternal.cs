/*
 * Native-layout result of an output device query. Get copies the result code across and resolves
 * the client-data pointer back to its managed object through Helper.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnQueryOutputDevicesInformationCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnQueryOutputDevicesInformationCallbackInfo>
	{
		/// <summary>
		/// The result code comes before the client data, and this order must match the native
		/// layout.
		/// </summary>
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		public IntPtr ClientDataPointer => m_ClientData;

		public void Get(out OnQueryOutputDevicesInformationCallbackInfo other)
		{
			other = default(OnQueryOutputDevicesInformationCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}
}
