/*
 * Carries native join-lobby-by-id results into managed code. EntryPoint sits behind one cached
 * delegate, and it fetches the user's callback and converts the data for it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnJoinLobbyByIdCallbackInternalImplementation
	{
		private static OnJoinLobbyByIdCallbackInternal s_Delegate;
		public static OnJoinLobbyByIdCallbackInternal Delegate
		{
			get
			{
				// The instance is only built when the field is still null, so repeated reads share
				// one delegate.
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinLobbyByIdCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnJoinLobbyByIdCallbackInternal))]
		public static void EntryPoint(ref JoinLobbyByIdCallbackInfoInternal data)
		{
			// If no callback is found or conversion fails, the call returns quietly.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnJoinLobbyByIdCallback callback, out JoinLobbyByIdCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
