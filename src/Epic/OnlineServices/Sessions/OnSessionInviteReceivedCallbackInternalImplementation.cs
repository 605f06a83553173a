/*
 * Delivers a native session-invite-received notification to a managed handler. Native code invokes
 * the delegate exposed by Delegate, and EntryPoint converts the raw info and calls the handler
 * Helper finds.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnSessionInviteReceivedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnSessionInviteReceivedCallbackInternal(/* const */ ref SessionInviteReceivedCallbackInfoInternal data);

	internal static class OnSessionInviteReceivedCallbackInternalImplementation
	{
		/// <summary>
		/// Holds the single delegate instance, created on the first read of Delegate.
		/// </summary>
		private static OnSessionInviteReceivedCallbackInternal s_Delegate;
		public static OnSessionInviteReceivedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSessionInviteReceivedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSessionInviteReceivedCallbackInternal))]
		public static void EntryPoint(/* const */ ref SessionInviteReceivedCallbackInfoInternal data)
		{
			OnSessionInviteReceivedCallback callback;
			SessionInviteReceivedCallbackInfo callbackInfo;
			// Uses TryGetCallback, so the lookup follows the same path as the accepted and
			// rejected invite notifications.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
