using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Structure containing information about the result of a RejectInvite call.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.RejectInviteCallbackInfoInternal']/*" />
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RejectInviteCallbackInfoInternal : ICallbackInfoInternal, IGettable<RejectInviteCallbackInfo>
	{
		/// <summary>
		/// Layout must match the native struct, with the result code first, then client data, using
		/// 8-byte packing.
		/// </summary>
		private Result m_ResultCode;
		/// <summary>
		/// Client-specified data passed into the original function
		/// </summary>
		private IntPtr m_ClientData;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out RejectInviteCallbackInfo other)
		{
			other = new RejectInviteCallbackInfo();
			other.ResultCode = m_ResultCode;
			object ClientDataLocal;
			// Recovers the managed client-data object from its pointer.
			Helper.Get(m_ClientData, out ClientDataLocal);
			other.ClientData = ClientDataLocal;
		}
	}
}
