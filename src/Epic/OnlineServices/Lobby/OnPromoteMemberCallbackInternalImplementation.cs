/*
 * Delivers native promote-member results to managed code. Delegate caches one wrapper for
 * EntryPoint, which looks up the user's callback and converts the data before invoking it.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnPromoteMemberCallbackInternalImplementation
	{
		private static OnPromoteMemberCallbackInternal s_Delegate;
		public static OnPromoteMemberCallbackInternal Delegate
		{
			get
			{
				// The delegate is built on first access and returned unchanged afterwards.
				if (s_Delegate == null)
				{
					s_Delegate = new OnPromoteMemberCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnPromoteMemberCallbackInternal))]
		public static void EntryPoint(ref PromoteMemberCallbackInfoInternal data)
		{
			// The user's callback is invoked with the converted info only if the helper succeeds.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnPromoteMemberCallback callback, out PromoteMemberCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
