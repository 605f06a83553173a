using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Structure containing information about the result of a query the user's pending invites query.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.QueryInvitesCallbackInfoInternal']/*" />
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryInvitesCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryInvitesCallbackInfo>
	{
		/// <summary>
		/// Field order and Pack = 8 mirror the native struct; reordering or inserting fields shifts
		/// every later offset.
		/// </summary>
		private Result m_ResultCode;
		/// <summary>
		/// Client-specified data passed into the original function
		/// </summary>
		private IntPtr m_ClientData;
		/// <summary>
		/// ProductUserId of the local user for whom we are querying their invites
		/// </summary>
		private IntPtr m_LocalUserId;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out QueryInvitesCallbackInfo other)
		{
			other = new QueryInvitesCallbackInfo();
			other.ResultCode = m_ResultCode;
			object ClientDataLocal;
			Helper.Get(m_ClientData, out ClientDataLocal);
			other.ClientData = ClientDataLocal;
			ProductUserId LocalUserIdLocal;
			// Wraps the raw user pointer as a ProductUserId for the managed result.
			Helper.Get<ProductUserId>(m_LocalUserId, out LocalUserIdLocal);
			other.LocalUserId = LocalUserIdLocal;
		}
	}
}
