/*
 * Hands the result of a send-invite request from native code to its managed handler. Helper
 * resolves the handler from the raw info and produces a SendInviteCallbackInfo, which EntryPoint
 * passes on.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnSendInviteCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnSendInviteCallbackInternal(/* const */ ref SendInviteCallbackInfoInternal data);

	internal static class OnSendInviteCallbackInternalImplementation
	{
		private static OnSendInviteCallbackInternal s_Delegate;
		public static OnSendInviteCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSendInviteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Lets native code call this static method back under ahead-of-time compilation.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnSendInviteCallbackInternal))]
		public static void EntryPoint(/* const */ ref SendInviteCallbackInfoInternal data)
		{
			OnSendInviteCallback callback;
			SendInviteCallbackInfo callbackInfo;
			// If Helper cannot resolve a handler, the call returns without invoking anything.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
