/*
 * Forwards native reject-invite results to managed code. The cached Delegate wraps EntryPoint,
 * which finds the user's callback and converts the data before calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnRejectInviteCallbackInternalImplementation
	{
		private static OnRejectInviteCallbackInternal s_Delegate;
		public static OnRejectInviteCallbackInternal Delegate
		{
			get
			{
				// The instance is made lazily and cached in the static field.
				if (s_Delegate == null)
				{
					s_Delegate = new OnRejectInviteCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnRejectInviteCallbackInternal))]
		public static void EntryPoint(ref RejectInviteCallbackInfoInternal data)
		{
			// If Helper.TryGetAndRemoveCallback returns false, no callback is called.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnRejectInviteCallback callback, out RejectInviteCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
