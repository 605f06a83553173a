/*
 * Routes a native create-user completion to the managed callback waiting for it. The Delegate
 * property builds one OnCreateUserCallbackInternal around EntryPoint on first use and returns that
 * cached instance afterwards. The static field keeps the delegate reachable for as long as the
 * type is loaded.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnCreateUserCallbackInternalImplementation
	{
		private static OnCreateUserCallbackInternal s_Delegate;
		public static OnCreateUserCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnCreateUserCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnCreateUserCallbackInternal))]
		public static void EntryPoint(ref CreateUserCallbackInfoInternal data)
		{
			OnCreateUserCallback callback;
			CreateUserCallbackInfo callbackInfo;
			// The callback runs only when Helper.TryGetAndRemoveCallback returns true; otherwise
			// the native data is dropped.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
