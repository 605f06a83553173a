/*
 * Passes native destroy-lobby results to managed code. EntryPoint is wrapped in one cached
 * delegate, and it looks up the user's callback and converts the info before invoking it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnDestroyLobbyCallbackInternalImplementation
	{
		private static OnDestroyLobbyCallbackInternal s_Delegate;
		public static OnDestroyLobbyCallbackInternal Delegate
		{
			get
			{
				// The delegate is made once on first access, and the static field then keeps that
				// instance referenced.
				if (s_Delegate == null)
				{
					s_Delegate = new OnDestroyLobbyCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDestroyLobbyCallbackInternal))]
		public static void EntryPoint(ref DestroyLobbyCallbackInfoInternal data)
		{
			// The user callback gets the converted info by ref, and only when the lookup and
			// conversion succeed.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnDestroyLobbyCallback callback, out DestroyLobbyCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
