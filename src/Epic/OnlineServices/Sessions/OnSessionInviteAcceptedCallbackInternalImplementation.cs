/*
 * Passes a native session-invite-accepted notification to a managed handler. EntryPoint converts
 * SessionInviteAcceptedCallbackInfoInternal into its public counterpart via Helper and calls the
 * handler that lookup returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnSessionInviteAcceptedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnSessionInviteAcceptedCallbackInternal(/* const */ ref SessionInviteAcceptedCallbackInfoInternal data);

	internal static class OnSessionInviteAcceptedCallbackInternalImplementation
	{
		/// <summary>
		/// Cached here after the first read so the same delegate is returned each time.
		/// </summary>
		private static OnSessionInviteAcceptedCallbackInternal s_Delegate;
		public static OnSessionInviteAcceptedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSessionInviteAcceptedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSessionInviteAcceptedCallbackInternal))]
		public static void EntryPoint(/* const */ ref SessionInviteAcceptedCallbackInfoInternal data)
		{
			OnSessionInviteAcceptedCallback callback;
			SessionInviteAcceptedCallbackInfo callbackInfo;
			// The non-removing lookup is used, matching the other invite notifications here. On
			// failure, the notification is dropped without calling anything.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
