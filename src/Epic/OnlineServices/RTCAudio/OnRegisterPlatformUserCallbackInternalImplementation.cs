/*
 * Exposes one native-callable delegate for platform-user registration completions and forwards
 * each one to the managed callback. Delegate creates the wrapper lazily and holds it statically so
 * one instance is shared. EntryPoint uses Helper.TryGetAndRemoveCallback, the same lookup the
 * output device query handler uses.
 */
using System;
using AOT;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	internal static class OnRegisterPlatformUserCallbackInternalImplementation
	{
		private static OnRegisterPlatformUserCallbackInternal s_Delegate;

		public static OnRegisterPlatformUserCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnRegisterPlatformUserCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnRegisterPlatformUserCallbackInternal))]
		public static void EntryPoint(ref OnRegisterPlatformUserCallbackInfoInternal data)
		{
			OnRegisterPlatformUserCallback callback;
			OnRegisterPlatformUserCallbackInfo callbackInfo;
			// When no matching callback is found, nothing is invoked.
			if (Helper.TryGetAndRemoveCallback<OnRegisterPlatformUserCallbackInfoInternal, OnRegisterPlatformUserCallback, OnRegisterPlatformUserCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
