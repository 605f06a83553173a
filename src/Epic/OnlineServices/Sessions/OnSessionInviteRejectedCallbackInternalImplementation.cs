/*
 * Forwards a native session-invite-rejected notification to a managed handler. EntryPoint receives
 * the raw info by reference and lets Helper find the handler and build a
 * SessionInviteRejectedCallbackInfo, then invokes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnSessionInviteRejectedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnSessionInviteRejectedCallbackInternal(/* const */ ref SessionInviteRejectedCallbackInfoInternal data);

	internal static class OnSessionInviteRejectedCallbackInternalImplementation
	{
		/// <summary>
		/// Built lazily by the Delegate getter and then reused, so the same instance is handed out
		/// on every read.
		/// </summary>
		private static OnSessionInviteRejectedCallbackInternal s_Delegate;
		public static OnSessionInviteRejectedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSessionInviteRejectedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSessionInviteRejectedCallbackInternal))]
		public static void EntryPoint(/* const */ ref SessionInviteRejectedCallbackInfoInternal data)
		{
			OnSessionInviteRejectedCallback callback;
			SessionInviteRejectedCallbackInfo callbackInfo;
			// Notification lookup without removal; if it fails, no handler runs.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
