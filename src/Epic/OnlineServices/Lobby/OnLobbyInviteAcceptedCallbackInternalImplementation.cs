/*
 * Delivers native lobby-invite-accepted notifications to managed code. Delegate caches a wrapper
 * for EntryPoint, which resolves the user's handler and converts the native info.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLobbyInviteAcceptedCallbackInternalImplementation
	{
		private static OnLobbyInviteAcceptedCallbackInternal s_Delegate;
		public static OnLobbyInviteAcceptedCallbackInternal Delegate
		{
			get
			{
				// The delegate is made on first access, and the static field keeps that same
				// instance for later reads.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLobbyInviteAcceptedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLobbyInviteAcceptedCallbackInternal))]
		public static void EntryPoint(ref LobbyInviteAcceptedCallbackInfoInternal data)
		{
			// The lookup here goes through Helper.TryGetCallback, the variant without "Remove" in
			// its name.
			if (Helper.TryGetCallback(ref data, out OnLobbyInviteAcceptedCallback callback, out LobbyInviteAcceptedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
