/*
 * Carries native send-invite results into managed code. One cached delegate exposes EntryPoint,
 * which resolves the user's callback and converts SendInviteCallbackInfoInternal for it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnSendInviteCallbackInternalImplementation
	{
		private static OnSendInviteCallbackInternal s_Delegate;
		public static OnSendInviteCallbackInternal Delegate
		{
			get
			{
				// The delegate is built once, on the first read of the property.
				if (s_Delegate == null)
				{
					s_Delegate = new OnSendInviteCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSendInviteCallbackInternal))]
		public static void EntryPoint(ref SendInviteCallbackInfoInternal data)
		{
			// The converted info is handed over by ref, and only after a successful lookup.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnSendInviteCallback callback, out SendInviteCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
