/*
 * Converts the native device-ID creation callback into CreateDeviceIdCallbackInfo, copying the
 * result code and resolving the client-data pointer through Helper.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Sequential layout means the field order must match the native struct; reordering the fields
	/// would break marshaling.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CreateDeviceIdCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreateDeviceIdCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out CreateDeviceIdCallbackInfo other)
		{
			other = default(CreateDeviceIdCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}
}
