/*
 * Routes a native parent-email update completion to its managed callback. The Delegate getter
 * lazily wraps EntryPoint and keeps the wrapper in a static field.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal static class OnUpdateParentEmailCallbackInternalImplementation
	{
		private static OnUpdateParentEmailCallbackInternal s_Delegate;
		public static OnUpdateParentEmailCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUpdateParentEmailCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUpdateParentEmailCallbackInternal))]
		public static void EntryPoint(ref UpdateParentEmailCallbackInfoInternal data)
		{
			OnUpdateParentEmailCallback callback;
			UpdateParentEmailCallbackInfo callbackInfo;
			// The callback runs only when this helper returns true, with the converted info passed
			// by reference.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
