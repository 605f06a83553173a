/*
 * Exposes one native-callable delegate for audio device changes and forwards each call to the
 * managed callback. Delegate creates the wrapper lazily and keeps it in a static field, so one
 * instance is reused and stays referenced.
 */
using System;
using AOT;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	internal static class OnAudioDevicesChangedCallbackInternalImplementation
	{
		private static OnAudioDevicesChangedCallbackInternal s_Delegate;

		public static OnAudioDevicesChangedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnAudioDevicesChangedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnAudioDevicesChangedCallbackInternal))]
		public static void EntryPoint(ref AudioDevicesChangedCallbackInfoInternal data)
		{
			OnAudioDevicesChangedCallback callback;
			AudioDevicesChangedCallbackInfo callbackInfo;
			// Helper looks up the managed callback tied to the data's client pointer and fills the
			// public info. The call is skipped when no callback is found.
			if (Helper.TryGetCallback<AudioDevicesChangedCallbackInfoInternal, OnAudioDevicesChangedCallback, AudioDevicesChangedCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
