/*
 * Relays native lobby-update notifications to managed code. One cached delegate wraps EntryPoint,
 * which finds the user's handler and converts the native info before calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLobbyUpdateReceivedCallbackInternalImplementation
	{
		private static OnLobbyUpdateReceivedCallbackInternal s_Delegate;
		public static OnLobbyUpdateReceivedCallbackInternal Delegate
		{
			get
			{
				// The delegate is made lazily and kept, so every read shares a single instance.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLobbyUpdateReceivedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLobbyUpdateReceivedCallbackInternal))]
		public static void EntryPoint(ref LobbyUpdateReceivedCallbackInfoInternal data)
		{
			// This calls the TryGetCallback helper rather than TryGetAndRemoveCallback.
			if (Helper.TryGetCallback(ref data, out OnLobbyUpdateReceivedCallback callback, out LobbyUpdateReceivedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
