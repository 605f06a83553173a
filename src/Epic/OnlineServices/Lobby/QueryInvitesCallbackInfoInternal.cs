/*
 * Holds the raw result of an invite query as received from native code. Get turns it into the
 * managed QueryInvitesCallbackInfo by copying the result code and resolving the client-data and
 * user-id pointers.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct QueryInvitesCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryInvitesCallbackInfo>
	{
		/// <summary>
		/// The fields are read in declaration order, which is the default sequential layout for a
		/// C# struct, so reordering them would misread the native data.
		/// </summary>
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;

		/// <summary>
		/// Exposes the raw client-data pointer through ICallbackInfoInternal without resolving it.
		/// </summary>
		public IntPtr ClientDataPointer => m_ClientData;

		public void Get(out QueryInvitesCallbackInfo other)
		{
			other = default;
			other.ResultCode = m_ResultCode;
			// The helper turns the pointer into the managed client-data object, which is then
			// stored in other.
			Helper.Get(m_ClientData, out object clientData);
			other.ClientData = clientData;
			// The pointer is turned into a ProductUserId wrapper before it is copied.
			Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId localUserId);
			other.LocalUserId = localUserId;
		}
	}
}
