/*
 * Forwards a native leave-session-requested notification to a managed handler. The cached StdCall
 * delegate is what native code calls, and EntryPoint converts the raw info and invokes the handler
 * that Helper finds for it.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnLeaveSessionRequestedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnLeaveSessionRequestedCallbackInternal(/* const */ ref LeaveSessionRequestedCallbackInfoInternal data);

	internal static class OnLeaveSessionRequestedCallbackInternalImplementation
	{
		/// <summary>
		/// Kept in a static field so the delegate stays reachable and one instance is reused after
		/// the first read.
		/// </summary>
		private static OnLeaveSessionRequestedCallbackInternal s_Delegate;
		public static OnLeaveSessionRequestedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnLeaveSessionRequestedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnLeaveSessionRequestedCallbackInternal))]
		public static void EntryPoint(/* const */ ref LeaveSessionRequestedCallbackInfoInternal data)
		{
			OnLeaveSessionRequestedCallback callback;
			LeaveSessionRequestedCallbackInfo callbackInfo;
			// Uses TryGetCallback, the non-removing lookup, like the other notification entry
			// points here. A failed lookup means no handler runs.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
