/*
 * Passes native leave-RTC-room results to managed code. One cached delegate exposes EntryPoint,
 * which finds the user's callback and converts the data for it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnLeaveRTCRoomCallbackInternalImplementation
	{
		private static OnLeaveRTCRoomCallbackInternal s_Delegate;
		public static OnLeaveRTCRoomCallbackInternal Delegate
		{
			get
			{
				// The delegate is created once, when the static field is still null.
				if (s_Delegate == null)
				{
					s_Delegate = new OnLeaveRTCRoomCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLeaveRTCRoomCallbackInternal))]
		public static void EntryPoint(ref LeaveRTCRoomCallbackInfoInternal data)
		{
			// If the helper returns false, no callback runs and nothing is reported.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnLeaveRTCRoomCallback callback, out LeaveRTCRoomCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
