/*
 * Holds the raw pointers delivered when a session invite is rejected; Get converts them into the
 * public SessionInviteRejectedCallbackInfo through Helper.Get, turning client data into an object,
 * the invite and session IDs into Utf8String and both user handles into ProductUserId.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	internal struct SessionInviteRejectedCallbackInfoInternal : ICallbackInfoInternal, IGettable<SessionInviteRejectedCallbackInfo>
	{
		/// <summary>
		/// The fields stay in declaration order because structs use sequential layout by default,
		/// so moving one would shift every later pointer.
		/// </summary>
		private IntPtr m_ClientData;
		private IntPtr m_InviteId;
		private IntPtr m_LocalUserId;
		private IntPtr m_TargetUserId;
		private IntPtr m_SessionId;

		public IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out SessionInviteRejectedCallbackInfo other)
		{
			other = new SessionInviteRejectedCallbackInfo();
			Object ClientDataPublic;
			Helper.Get(m_ClientData, out ClientDataPublic);
			other.ClientData = ClientDataPublic;
			Utf8String InviteIdPublic;
			Helper.Get(m_InviteId, out InviteIdPublic);
			other.InviteId = InviteIdPublic;
			ProductUserId LocalUserIdPublic;
			Helper.Get<ProductUserId>(m_LocalUserId, out LocalUserIdPublic);
			other.LocalUserId = LocalUserIdPublic;
			ProductUserId TargetUserIdPublic;
			Helper.Get<ProductUserId>(m_TargetUserId, out TargetUserIdPublic);
			other.TargetUserId = TargetUserIdPublic;
			Utf8String SessionIdPublic;
			Helper.Get(m_SessionId, out SessionIdPublic);
			other.SessionId = SessionIdPublic;
		}
	}
}
