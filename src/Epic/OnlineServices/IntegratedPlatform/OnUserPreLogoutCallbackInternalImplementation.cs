/*
 * Bridges native pre-logout notifications to a managed callback that decides how logout should
 * proceed. The cached Delegate wraps EntryPoint. EntryPoint converts the native data, looks up the
 * registered callback through Helper.TryGetCallback, and returns the action that callback chooses.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	internal static class OnUserPreLogoutCallbackInternalImplementation
	{
		private static OnUserPreLogoutCallbackInternal s_Delegate;

		public static OnUserPreLogoutCallbackInternal Delegate
		{
			get
			{
				if (OnUserPreLogoutCallbackInternalImplementation.s_Delegate == null)
				{
					OnUserPreLogoutCallbackInternalImplementation.s_Delegate = new OnUserPreLogoutCallbackInternal(OnUserPreLogoutCallbackInternalImplementation.EntryPoint);
				}
				return OnUserPreLogoutCallbackInternalImplementation.s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUserPreLogoutCallbackInternal))]
		public static IntegratedPlatformPreLogoutAction EntryPoint(ref UserPreLogoutCallbackInfoInternal data)
		{
			OnUserPreLogoutCallback callback;
			UserPreLogoutCallbackInfo callbackInfo;
			// Keeps the callback after lookup, so each registration fires on every logout.
			if (Helper.TryGetCallback<UserPreLogoutCallbackInfoInternal, OnUserPreLogoutCallback, UserPreLogoutCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				return callback(ref callbackInfo);
			}
			// When no callback is found, this default answer lets the logout go ahead at once
			// rather than waiting.
			return IntegratedPlatformPreLogoutAction.ProcessLogoutImmediately;
		}
	}
}
