/*
 * Delivers native join-RTC-room results to managed code. EntryPoint is wrapped in a single cached
 * delegate, and it finds the user's callback and converts the info.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnJoinRTCRoomCallbackInternalImplementation
	{
		private static OnJoinRTCRoomCallbackInternal s_Delegate;
		public static OnJoinRTCRoomCallbackInternal Delegate
		{
			get
			{
				// The delegate is created once, on the first read of the property.
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinRTCRoomCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnJoinRTCRoomCallbackInternal))]
		public static void EntryPoint(ref JoinRTCRoomCallbackInfoInternal data)
		{
			// When the helper reports failure, the user's callback is skipped without any error.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnJoinRTCRoomCallback callback, out JoinRTCRoomCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
