/*
 * Delivers native update-lobby results to managed code. Delegate hands out one cached wrapper
 * around EntryPoint, which resolves the user's callback and converts the data for it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnUpdateLobbyCallbackInternalImplementation
	{
		private static OnUpdateLobbyCallbackInternal s_Delegate;
		public static OnUpdateLobbyCallbackInternal Delegate
		{
			get
			{
				// The delegate is made lazily and reused from the static field afterwards.
				if (s_Delegate == null)
				{
					s_Delegate = new OnUpdateLobbyCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUpdateLobbyCallbackInternal))]
		public static void EntryPoint(ref UpdateLobbyCallbackInfoInternal data)
		{
			// If the lookup fails, EntryPoint returns without calling anything.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnUpdateLobbyCallback callback, out UpdateLobbyCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
