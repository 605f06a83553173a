/*
 * Carries a join-session-accepted notification from native code to a managed handler. Native code
 * calls the StdCall delegate handed out by Delegate, and EntryPoint asks Helper for the handler
 * and a converted info struct, then invokes the handler with it.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnJoinSessionAcceptedCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnJoinSessionAcceptedCallbackInternal(/* const */ ref JoinSessionAcceptedCallbackInfoInternal data);

	internal static class OnJoinSessionAcceptedCallbackInternalImplementation
	{
		/// <summary>
		/// Built on the first read of Delegate and returned on every later read, so each caller
		/// gets the same delegate instance.
		/// </summary>
		private static OnJoinSessionAcceptedCallbackInternal s_Delegate;
		public static OnJoinSessionAcceptedCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinSessionAcceptedCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnJoinSessionAcceptedCallbackInternal))]
		public static void EntryPoint(/* const */ ref JoinSessionAcceptedCallbackInfoInternal data)
		{
			OnJoinSessionAcceptedCallback callback;
			JoinSessionAcceptedCallbackInfo callbackInfo;
			// This notification is looked up with TryGetCallback rather than
			// TryGetAndRemoveCallback. If the lookup fails, the event is dropped without calling
			// anything.
			if (Helper.TryGetCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
