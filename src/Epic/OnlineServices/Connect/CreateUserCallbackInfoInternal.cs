/*
 * Converts the native user-creation callback into CreateUserCallbackInfo. The result code is
 * copied, and the client-data pointer and local user pointer are each resolved through Helper.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// The field order must match the native struct for sequential marshaling to read each field
	/// correctly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CreateUserCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreateUserCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out CreateUserCallbackInfo other)
		{
			other = default(CreateUserCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
		}
	}
}
