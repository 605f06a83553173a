/*
 * Turns native join-lobby results into managed callback calls. The cached Delegate exposes
 * EntryPoint, which does the lookup and conversion.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnJoinLobbyCallbackInternalImplementation
	{
		private static OnJoinLobbyCallbackInternal s_Delegate;
		public static OnJoinLobbyCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on first use and then reused from the static field.
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinLobbyCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnJoinLobbyCallbackInternal))]
		public static void EntryPoint(ref JoinLobbyCallbackInfoInternal data)
		{
			// The user's callback runs only when Helper.TryGetAndRemoveCallback returns true.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnJoinLobbyCallback callback, out JoinLobbyCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
