/*
 * Routes the native delete-cache completion to the managed callback: native code calls EntryPoint
 * through one cached delegate, which finds the registered handler and invokes it.
 */
using System;
using AOT;

namespace Epic.OnlineServices.TitleStorage
{
	internal static class OnDeleteCacheCompleteCallbackInternalImplementation
	{
		private static OnDeleteCacheCompleteCallbackInternal s_Delegate;
		public static OnDeleteCacheCompleteCallbackInternal Delegate
		{
			get
			{
				// Built on first use and kept in the static field, so every call returns the same
				// instance and it stays reachable.
				if (s_Delegate == null)
				{
					s_Delegate = new OnDeleteCacheCompleteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDeleteCacheCompleteCallbackInternal))]
		public static void EntryPoint(ref DeleteCacheCallbackInfoInternal data)
		{
			OnDeleteCacheCompleteCallback callback;
			DeleteCacheCallbackInfo callbackInfo;

			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
