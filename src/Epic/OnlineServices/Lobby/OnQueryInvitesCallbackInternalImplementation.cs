/*
 * Routes native query-invites results into managed code. A single cached delegate exposes
 * EntryPoint, which resolves the user's callback and converts QueryInvitesCallbackInfoInternal.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal static class OnQueryInvitesCallbackInternalImplementation
	{
		private static OnQueryInvitesCallbackInternal s_Delegate;
		public static OnQueryInvitesCallbackInternal Delegate
		{
			get
			{
				// The delegate is created once, when the field is found null.
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryInvitesCallbackInternal(EntryPoint);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryInvitesCallbackInternal))]
		public static void EntryPoint(ref QueryInvitesCallbackInfoInternal data)
		{
			// If the lookup or conversion fails, the result is dropped silently.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnQueryInvitesCallback callback, out QueryInvitesCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
