/*
 * Carries a finished session search's result code and client-data pointer; Get copies the code
 * unchanged and resolves the pointer to an object through Helper.Get.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	internal struct SessionSearchFindCallbackInfoInternal : ICallbackInfoInternal, IGettable<SessionSearchFindCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;

		public IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out SessionSearchFindCallbackInfo other)
		{
			other = new SessionSearchFindCallbackInfo();
			other.ResultCode = m_ResultCode;
			Object ClientDataPublic;
			Helper.Get(m_ClientData, out ClientDataPublic);
			other.ClientData = ClientDataPublic;
		}
	}
}
