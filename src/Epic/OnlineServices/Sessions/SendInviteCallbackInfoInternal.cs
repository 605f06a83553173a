/*
 * Gives the native layout of a send-invite result and its conversion to the public
 * SendInviteCallbackInfo. Helper reads ClientDataPointer to find the handler, and Get fills the
 * public struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Structure containing information about the result of a SendInvite call.
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SendInviteCallbackInfoInternal']/*" />
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SendInviteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SendInviteCallbackInfo>
	{
		/// <summary>
		/// Sequential layout makes field order part of the native contract, so these fields must
		/// keep this order.
		/// </summary>
		private Result m_ResultCode;
		private IntPtr m_ClientData;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out SendInviteCallbackInfo other)
		{
			other = new SendInviteCallbackInfo();
			other.ResultCode = m_ResultCode;
			object ClientDataLocal;
			// Turns the raw client-data pointer back into the managed object passed in by the
			// caller.
			Helper.Get(m_ClientData, out ClientDataLocal);
			other.ClientData = ClientDataLocal;
		}
	}
}
