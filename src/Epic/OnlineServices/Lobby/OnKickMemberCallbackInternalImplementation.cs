/*
 * Forwards native kick-member results to managed code. A single cached delegate wraps EntryPoint,
 * which looks up the user's callback and converts the data before calling it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnKickMemberCallbackInternalImplementation
	{
		private static OnKickMemberCallbackInternal s_Delegate;
		public static OnKickMemberCallbackInternal Delegate
		{
			get
			{
				// The delegate is built lazily, and the static field holds that one instance
				// afterwards.
				if (s_Delegate == null)
				{
					s_Delegate = new OnKickMemberCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnKickMemberCallbackInternal))]
		public static void EntryPoint(ref KickMemberCallbackInfoInternal data)
		{
			// The converted info is passed by ref, and only after a successful lookup.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnKickMemberCallback callback, out KickMemberCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
