/*
 * Turns native lobby-member-update notifications into managed handler calls. Delegate hands out
 * one cached wrapper around EntryPoint, which looks up the user's handler and converts the native
 * data.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLobbyMemberUpdateReceivedCallbackInternalImplementation
	{
		private static OnLobbyMemberUpdateReceivedCallbackInternal s_Delegate;
		public static OnLobbyMemberUpdateReceivedCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on the first read, and the static field then holds it for
				// every later caller.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLobbyMemberUpdateReceivedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLobbyMemberUpdateReceivedCallbackInternal))]
		public static void EntryPoint(ref LobbyMemberUpdateReceivedCallbackInfoInternal data)
		{
			// This calls Helper.TryGetCallback, and when it returns false the update is dropped
			// without any error.
			if (Helper.TryGetCallback(ref data, out OnLobbyMemberUpdateReceivedCallback callback, out LobbyMemberUpdateReceivedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
