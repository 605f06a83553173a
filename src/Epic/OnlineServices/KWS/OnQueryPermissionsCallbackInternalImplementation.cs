/*
 * Routes a native permissions-query completion to its managed callback. The Delegate getter lazily
 * builds one wrapper around EntryPoint and keeps it in the static field.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnQueryPermissionsCallbackInternalImplementation
	{
		private static OnQueryPermissionsCallbackInternal s_Delegate;
		public static OnQueryPermissionsCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryPermissionsCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryPermissionsCallbackInternal))]
		public static void EntryPoint(ref QueryPermissionsCallbackInfoInternal data)
		{
			OnQueryPermissionsCallback callback;
			QueryPermissionsCallbackInfo callbackInfo;
			// The helper returns the managed callback and the converted info; the callback runs
			// only when it returns true.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
