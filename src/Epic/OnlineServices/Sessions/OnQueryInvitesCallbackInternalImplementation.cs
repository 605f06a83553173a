/*
 * Completes a query-invites request on the managed side. Native code calls the cached delegate,
 * and EntryPoint converts QueryInvitesCallbackInfoInternal into the public info struct and calls
 * the matching handler.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnQueryInvitesCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnQueryInvitesCallbackInternal(/* const */ ref QueryInvitesCallbackInfoInternal data);

	internal static class OnQueryInvitesCallbackInternalImplementation
	{
		/// <summary>
		/// Created lazily by the Delegate getter and reused for every later read.
		/// </summary>
		private static OnQueryInvitesCallbackInternal s_Delegate;
		public static OnQueryInvitesCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryInvitesCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryInvitesCallbackInternal))]
		public static void EntryPoint(/* const */ ref QueryInvitesCallbackInfoInternal data)
		{
			OnQueryInvitesCallback callback;
			QueryInvitesCallbackInfo callbackInfo;
			// The removing lookup pairs this completion with its handler. When no handler is
			// found, nothing is invoked and the result goes unreported.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
