/*
 * Relays native leave-lobby-requested notifications to managed code. The cached Delegate wraps
 * EntryPoint, which looks up the user's handler and converts the native info before calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLeaveLobbyRequestedCallbackInternalImplementation
	{
		private static OnLeaveLobbyRequestedCallbackInternal s_Delegate;
		public static OnLeaveLobbyRequestedCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on the first read only, and every read after that returns
				// the cached instance.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLeaveLobbyRequestedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLeaveLobbyRequestedCallbackInternal))]
		public static void EntryPoint(ref LeaveLobbyRequestedCallbackInfoInternal data)
		{
			// Like the other notification entries here, this calls Helper.TryGetCallback rather
			// than TryGetAndRemoveCallback.
			if (Helper.TryGetCallback(ref data, out OnLeaveLobbyRequestedCallback callback, out LeaveLobbyRequestedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
