/*
 * Bridges native login-status notifications to managed callbacks. The Delegate property creates a
 * single delegate around EntryPoint on first use and keeps a reference to it. EntryPoint asks
 * Helper.TryGetCallback to convert the native data into a managed info struct and to find the
 * registered callback. It invokes the callback only when that lookup succeeds and otherwise
 * ignores the event.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	internal static class OnUserLoginStatusChangedCallbackInternalImplementation
	{
		private static OnUserLoginStatusChangedCallbackInternal s_Delegate;

		public static OnUserLoginStatusChangedCallbackInternal Delegate
		{
			get
			{
				if (OnUserLoginStatusChangedCallbackInternalImplementation.s_Delegate == null)
				{
					OnUserLoginStatusChangedCallbackInternalImplementation.s_Delegate = new OnUserLoginStatusChangedCallbackInternal(OnUserLoginStatusChangedCallbackInternalImplementation.EntryPoint);
				}
				return OnUserLoginStatusChangedCallbackInternalImplementation.s_Delegate;
			}
		}

		/// <summary>
		/// The attribute marks this static method as a target that native code can call under Mono
		/// ahead-of-time compilation.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnUserLoginStatusChangedCallbackInternal))]
		public static void EntryPoint(ref UserLoginStatusChangedCallbackInfoInternal data)
		{
			OnUserLoginStatusChangedCallback callback;
			UserLoginStatusChangedCallbackInfo callbackInfo;
			if (Helper.TryGetCallback<UserLoginStatusChangedCallbackInfoInternal, OnUserLoginStatusChangedCallback, UserLoginStatusChangedCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
