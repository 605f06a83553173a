/*
 * Converts the native device-ID deletion callback into DeleteDeviceIdCallbackInfo, copying the
 * result code and resolving the client-data pointer through Helper.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DeleteDeviceIdCallbackInfoInternal : ICallbackInfoInternal, IGettable<DeleteDeviceIdCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;

		/// <summary>
		/// Exposes the raw client-data pointer without resolving it, unlike Get, which turns it
		/// into an object.
		/// </summary>
		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out DeleteDeviceIdCallbackInfo other)
		{
			other = default(DeleteDeviceIdCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}
}
