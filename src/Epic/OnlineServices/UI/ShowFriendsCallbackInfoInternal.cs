/*
 * Sequential, 8-byte-packed mirror of the native show-friends result; Get copies the result code
 * and resolves the client data and local user pointers through Helper.Get into
 * ShowFriendsCallbackInfo.
 */
using System;
using System.Runtime.InteropServices;


namespace Epic.OnlineServices.UI
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ShowFriendsCallbackInfoInternal : ICallbackInfoInternal, IGettable<ShowFriendsCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;

		/// <summary>
		/// Returns the raw client data pointer without converting it, for the ICallbackInfoInternal
		/// interface this struct implements.
		/// </summary>
		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out ShowFriendsCallbackInfo other)
		{
			other = new ShowFriendsCallbackInfo();
			other.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object ClientData);
			other.ClientData = ClientData;
			Helper.Get(m_LocalUserId, out EpicAccountId LocalUserId);
			other.LocalUserId = LocalUserId;
		}
	}
}
