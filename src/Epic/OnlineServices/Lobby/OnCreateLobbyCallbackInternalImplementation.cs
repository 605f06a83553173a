/*
 * Hands native create-lobby results to managed code. Delegate supplies one cached delegate for
 * EntryPoint, and EntryPoint finds the user's callback and converts the native data before calling
 * it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnCreateLobbyCallbackInternalImplementation
	{
		private static OnCreateLobbyCallbackInternal s_Delegate;
		public static OnCreateLobbyCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on the first read only, so every later read returns the
				// same instance kept in the static field.
				if (s_Delegate == null)
				{
					s_Delegate = new OnCreateLobbyCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnCreateLobbyCallbackInternal))]
		public static void EntryPoint(ref CreateLobbyCallbackInfoInternal data)
		{
			// If the helper returns false, nothing runs and no error is raised.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnCreateLobbyCallback callback, out CreateLobbyCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
