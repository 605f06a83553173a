/*
 * Routes native search completions to managed code: Delegate caches one delegate over EntryPoint,
 * which looks up the matching callback and its info and invokes it.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	internal static class SessionSearchOnFindCallbackInternalImplementation
	{
		private static SessionSearchOnFindCallbackInternal s_Delegate;

		public static SessionSearchOnFindCallbackInternal Delegate
		{
			get
			{
				// Created on first access; the static field keeps it from being garbage collected.
				if (s_Delegate == null)
				{
					s_Delegate = new SessionSearchOnFindCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(SessionSearchOnFindCallbackInternal))]
		public static void EntryPoint(ref SessionSearchFindCallbackInfoInternal data)
		{
			SessionSearchOnFindCallback callback;
			SessionSearchFindCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
