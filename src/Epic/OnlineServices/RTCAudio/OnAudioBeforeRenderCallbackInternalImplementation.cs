/*
 * Exposes one native-callable delegate for before-render audio events and forwards each call to
 * the managed callback. Delegate creates the wrapper on first use and stores it in a static field,
 * so every caller receives the same instance and it stays referenced.
 */
using System;
using AOT;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	internal static class OnAudioBeforeRenderCallbackInternalImplementation
	{
		private static OnAudioBeforeRenderCallbackInternal s_Delegate;

		public static OnAudioBeforeRenderCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnAudioBeforeRenderCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// MonoPInvokeCallback marks this static method so ahead-of-time builds can let native code
		/// call it.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnAudioBeforeRenderCallbackInternal))]
		public static void EntryPoint(ref AudioBeforeRenderCallbackInfoInternal data)
		{
			OnAudioBeforeRenderCallback callback;
			AudioBeforeRenderCallbackInfo callbackInfo;
			// The callback runs only when Helper finds one registered for this data and converts
			// the data successfully.
			if (Helper.TryGetCallback<AudioBeforeRenderCallbackInfoInternal, OnAudioBeforeRenderCallback, AudioBeforeRenderCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
