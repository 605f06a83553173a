/*
 * Routes native permissions-update notifications to a managed callback. Delegate lazily wraps
 * EntryPoint once and reuses that instance. Unlike the other KWS bridges here, EntryPoint calls
 * Helper.TryGetCallback rather than TryGetAndRemoveCallback.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnPermissionsUpdateReceivedCallbackInternalImplementation
	{
		private static OnPermissionsUpdateReceivedCallbackInternal s_Delegate;
		public static OnPermissionsUpdateReceivedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnPermissionsUpdateReceivedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnPermissionsUpdateReceivedCallbackInternal))]
		public static void EntryPoint(ref PermissionsUpdateReceivedCallbackInfoInternal data)
		{
			OnPermissionsUpdateReceivedCallback callback;
			PermissionsUpdateReceivedCallbackInfo callbackInfo;
			// The callback runs only when this returns true, with the converted callback info
			// passed by reference.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
