/*
 * Forwards native lobby-invite-rejected notifications to managed code. The cached Delegate wraps
 * EntryPoint, which resolves the user's handler and converts the native info for it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLobbyInviteRejectedCallbackInternalImplementation
	{
		private static OnLobbyInviteRejectedCallbackInternal s_Delegate;
		public static OnLobbyInviteRejectedCallbackInternal Delegate
		{
			get
			{
				// The instance is created only once, and later reads get the stored delegate.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLobbyInviteRejectedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLobbyInviteRejectedCallbackInternal))]
		public static void EntryPoint(ref LobbyInviteRejectedCallbackInfoInternal data)
		{
			// Like the other invite notifications, this calls TryGetCallback rather than the
			// remove variant.
			if (Helper.TryGetCallback(ref data, out OnLobbyInviteRejectedCallback callback, out LobbyInviteRejectedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
