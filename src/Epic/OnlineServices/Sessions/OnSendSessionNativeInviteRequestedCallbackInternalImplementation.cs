/*
 * Bridges a native request to send a session invite through the platform's own invite system to a
 * managed handler. Native code calls the cached StdCall delegate. EntryPoint converts the raw
 * info, looks up the handler with Helper and invokes it when the lookup succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnSendSessionNativeInviteRequestedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnSendSessionNativeInviteRequestedCallbackInternal(/* const */ ref SendSessionNativeInviteRequestedCallbackInfoInternal data);

	internal static class OnSendSessionNativeInviteRequestedCallbackInternalImplementation
	{
		/// <summary>
		/// Assigned on the first read of Delegate; later reads return this same instance without
		/// building a new one.
		/// </summary>
		private static OnSendSessionNativeInviteRequestedCallbackInternal s_Delegate;
		public static OnSendSessionNativeInviteRequestedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSendSessionNativeInviteRequestedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSendSessionNativeInviteRequestedCallbackInternal))]
		public static void EntryPoint(/* const */ ref SendSessionNativeInviteRequestedCallbackInfoInternal data)
		{
			OnSendSessionNativeInviteRequestedCallback callback;
			SendSessionNativeInviteRequestedCallbackInfo callbackInfo;
			// A notification rather than a request completion, so TryGetCallback is used instead
			// of the removing lookup.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
