/*
 * Routes a native age-gate query completion to its managed callback. Delegate creates the wrapper
 * around EntryPoint on first access and then returns the same cached instance.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnQueryAgeGateCallbackInternalImplementation
	{
		private static OnQueryAgeGateCallbackInternal s_Delegate;
		public static OnQueryAgeGateCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryAgeGateCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks EntryPoint as a static method that native code can call back into, which Mono
		/// ahead-of-time builds require.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnQueryAgeGateCallbackInternal))]
		public static void EntryPoint(ref QueryAgeGateCallbackInfoInternal data)
		{
			OnQueryAgeGateCallback callback;
			QueryAgeGateCallbackInfo callbackInfo;
			// When the helper returns false, no callback is invoked.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
