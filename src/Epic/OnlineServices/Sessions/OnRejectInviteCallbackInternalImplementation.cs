/*
 * Routes the result of a reject-invite request from native code to its managed handler. EntryPoint
 * turns the raw RejectInviteCallbackInfoInternal into RejectInviteCallbackInfo through Helper,
 * which also supplies the handler.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnRejectInviteCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnRejectInviteCallbackInternal(/* const */ ref RejectInviteCallbackInfoInternal data);

	internal static class OnRejectInviteCallbackInternalImplementation
	{
		private static OnRejectInviteCallbackInternal s_Delegate;
		public static OnRejectInviteCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnRejectInviteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnRejectInviteCallbackInternal))]
		public static void EntryPoint(/* const */ ref RejectInviteCallbackInfoInternal data)
		{
			OnRejectInviteCallback callback;
			RejectInviteCallbackInfo callbackInfo;
			// Completion results use the removing lookup, unlike the invite notifications that use
			// TryGetCallback.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				// The converted info is passed by reference, so the handler sees the struct Helper
				// filled in.
				callback(ref callbackInfo);
			}
		}
	}
}
