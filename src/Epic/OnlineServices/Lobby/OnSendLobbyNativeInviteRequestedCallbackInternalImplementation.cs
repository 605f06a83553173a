/*
 * Relays native send-lobby-native-invite-requested notifications to managed code. Delegate caches
 * a wrapper for EntryPoint, which looks up the user's handler and converts the native data before
 * calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnSendLobbyNativeInviteRequestedCallbackInternalImplementation
	{
		private static OnSendLobbyNativeInviteRequestedCallbackInternal s_Delegate;
		public static OnSendLobbyNativeInviteRequestedCallbackInternal Delegate
		{
			get
			{
				// The delegate is created on first access, and the static field then keeps that
				// single instance for every later read.
				if (s_Delegate == null)
				{
					s_Delegate = new OnSendLobbyNativeInviteRequestedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSendLobbyNativeInviteRequestedCallbackInternal))]
		public static void EntryPoint(ref SendLobbyNativeInviteRequestedCallbackInfoInternal data)
		{
			// This calls Helper.TryGetCallback, and when it returns false the handler is not run
			// and nothing is reported.
			if (Helper.TryGetCallback(ref data, out OnSendLobbyNativeInviteRequestedCallback callback, out SendLobbyNativeInviteRequestedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
