/*
 * Holds a native send-invite result. Get copies the result code and resolves the client-data and
 * lobby-id pointers into QueryInvites-style managed values.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct SendInviteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SendInviteCallbackInfo>
	{
		/// <summary>
		/// The field order follows the struct's default sequential layout, which matches the data
		/// read from native code.
		/// </summary>
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LobbyId;

		/// <summary>
		/// Gives ICallbackInfoInternal the unconverted client-data pointer.
		/// </summary>
		public IntPtr ClientDataPointer => m_ClientData;

		public void Get(out SendInviteCallbackInfo other)
		{
			other = default;
			other.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object clientData);
			other.ClientData = clientData;
			// The lobby id pointer is read into a Utf8String.
			Helper.Get(m_LobbyId, out Utf8String lobbyId);
			other.LobbyId = lobbyId;
		}
	}
}
