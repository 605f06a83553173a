/*
 * Reports the completion of a start-session request to its managed handler. Native code calls the
 * cached StdCall delegate, and EntryPoint converts StartSessionCallbackInfoInternal and invokes
 * the handler that Helper returns for it.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Callback for when StartSession has completed
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnStartSessionCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnStartSessionCallbackInternal(/* const */ ref StartSessionCallbackInfoInternal data);

	internal static class OnStartSessionCallbackInternalImplementation
	{
		/// <summary>
		/// Created on the first read of Delegate and returned unchanged afterwards.
		/// </summary>
		private static OnStartSessionCallbackInternal s_Delegate;
		public static OnStartSessionCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnStartSessionCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnStartSessionCallbackInternal))]
		public static void EntryPoint(/* const */ ref StartSessionCallbackInfoInternal data)
		{
			OnStartSessionCallback callback;
			StartSessionCallbackInfo callbackInfo;
			// Completion results go through the removing lookup, as in the join, end and update
			// session entry points. On failure, nothing is invoked.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
