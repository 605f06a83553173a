/*
 * Routes a native permission-request completion to its managed callback. Delegate lazily wraps
 * EntryPoint once and returns the cached wrapper on later reads.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnRequestPermissionsCallbackInternalImplementation
	{
		private static OnRequestPermissionsCallbackInternal s_Delegate;
		public static OnRequestPermissionsCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnRequestPermissionsCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnRequestPermissionsCallbackInternal))]
		public static void EntryPoint(ref RequestPermissionsCallbackInfoInternal data)
		{
			OnRequestPermissionsCallback callback;
			RequestPermissionsCallbackInfo callbackInfo;
			// Only a true result from Helper.TryGetAndRemoveCallback leads to the callback being
			// invoked with the converted info.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
