/*
 * Exposes one native-callable delegate for output device query completions and forwards each
 * completion to the managed callback. Delegate creates the wrapper once and keeps it in a static
 * field so the same instance is reused. EntryPoint looks up the callback with
 * Helper.TryGetAndRemoveCallback rather than TryGetCallback, as fits a one-time completion.
 */
using System;
using AOT;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	internal static class OnQueryOutputDevicesInformationCallbackInternalImplementation
	{
		private static OnQueryOutputDevicesInformationCallbackInternal s_Delegate;

		public static OnQueryOutputDevicesInformationCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryOutputDevicesInformationCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryOutputDevicesInformationCallbackInternal))]
		public static void EntryPoint(ref OnQueryOutputDevicesInformationCallbackInfoInternal data)
		{
			OnQueryOutputDevicesInformationCallback callback;
			OnQueryOutputDevicesInformationCallbackInfo callbackInfo;
			// The callback is invoked only when the lookup succeeds. Otherwise the completion is
			// ignored.
			if (Helper.TryGetAndRemoveCallback<OnQueryOutputDevicesInformationCallbackInfoInternal, OnQueryOutputDevicesInformationCallback, OnQueryOutputDevicesInformationCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
