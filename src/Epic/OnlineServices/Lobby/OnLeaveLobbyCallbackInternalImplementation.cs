/*
 * Routes native leave-lobby results into managed code. Delegate caches one wrapper around
 * EntryPoint, which resolves the user's callback and converts the data.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLeaveLobbyCallbackInternalImplementation
	{
		private static OnLeaveLobbyCallbackInternal s_Delegate;
		public static OnLeaveLobbyCallbackInternal Delegate
		{
			get
			{
				// The instance is made when first requested and returned unchanged on later reads.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLeaveLobbyCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLeaveLobbyCallbackInternal))]
		public static void EntryPoint(ref LeaveLobbyCallbackInfoInternal data)
		{
			// If the lookup fails, EntryPoint does nothing.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnLeaveLobbyCallback callback, out LeaveLobbyCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
