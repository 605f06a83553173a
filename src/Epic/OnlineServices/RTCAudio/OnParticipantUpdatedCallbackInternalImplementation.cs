/*
 * Exposes one native-callable delegate for participant updates and forwards each call to the
 * managed callback. Delegate builds the wrapper once and stores it statically, so every caller
 * shares that instance and it remains referenced.
 */
using System;
using AOT;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	internal static class OnParticipantUpdatedCallbackInternalImplementation
	{
		private static OnParticipantUpdatedCallbackInternal s_Delegate;

		public static OnParticipantUpdatedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnParticipantUpdatedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnParticipantUpdatedCallbackInternal))]
		public static void EntryPoint(ref ParticipantUpdatedCallbackInfoInternal data)
		{
			OnParticipantUpdatedCallback callback;
			ParticipantUpdatedCallbackInfo callbackInfo;
			// The user callback runs only if Helper finds a registered callback and produces the
			// converted info.
			if (Helper.TryGetCallback<ParticipantUpdatedCallbackInfoInternal, OnParticipantUpdatedCallback, ParticipantUpdatedCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
