/*
 * Passes native RTC-room connection-change notifications to managed code. Delegate caches one
 * wrapper around EntryPoint, which looks up the user's handler and converts the native info before
 * calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnRTCRoomConnectionChangedCallbackInternalImplementation
	{
		private static OnRTCRoomConnectionChangedCallbackInternal s_Delegate;
		public static OnRTCRoomConnectionChangedCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on the first read, and all later reads return the stored
				// one.
				if (s_Delegate == null)
				{
					s_Delegate = new OnRTCRoomConnectionChangedCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnRTCRoomConnectionChangedCallbackInternal))]
		public static void EntryPoint(ref RTCRoomConnectionChangedCallbackInfoInternal data)
		{
			// This calls Helper.TryGetCallback, matching the other notification entries rather
			// than the completion ones.
			if (Helper.TryGetCallback(ref data, out OnRTCRoomConnectionChangedCallback callback, out RTCRoomConnectionChangedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
