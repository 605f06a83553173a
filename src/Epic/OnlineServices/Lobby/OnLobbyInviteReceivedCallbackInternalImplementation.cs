/*
 * Carries native lobby-invite-received notifications into managed code. EntryPoint sits behind one
 * cached delegate, and it looks up the user's handler and converts the data.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLobbyInviteReceivedCallbackInternalImplementation
	{
		private static OnLobbyInviteReceivedCallbackInternal s_Delegate;
		public static OnLobbyInviteReceivedCallbackInternal Delegate
		{
			get
			{
				// The delegate is built lazily on first read and reused after that.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLobbyInviteReceivedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLobbyInviteReceivedCallbackInternal))]
		public static void EntryPoint(ref LobbyInviteReceivedCallbackInfoInternal data)
		{
			// This uses Helper.TryGetCallback, and the handler runs only when that call returns
			// true.
			if (Helper.TryGetCallback(ref data, out OnLobbyInviteReceivedCallback callback, out LobbyInviteReceivedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
