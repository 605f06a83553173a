/*
 * Relays native join-lobby-accepted notifications to managed code. The cached Delegate wraps
 * EntryPoint, which resolves the user's handler and converts the native data before calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnJoinLobbyAcceptedCallbackInternalImplementation
	{
		private static OnJoinLobbyAcceptedCallbackInternal s_Delegate;
		public static OnJoinLobbyAcceptedCallbackInternal Delegate
		{
			get
			{
				// The delegate is made lazily and cached, so every read hands out the same
				// delegate object.
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinLobbyAcceptedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnJoinLobbyAcceptedCallbackInternal))]
		public static void EntryPoint(ref JoinLobbyAcceptedCallbackInfoInternal data)
		{
			// This file calls Helper.TryGetCallback, not the TryGetAndRemoveCallback variant used
			// by the create, join and leave completions in this namespace.
			if (Helper.TryGetCallback(ref data, out OnJoinLobbyAcceptedCallback callback, out JoinLobbyAcceptedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
