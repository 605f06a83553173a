/*
 * Delivers the native completion of a join-session request to its managed handler. EntryPoint
 * receives the raw info by reference, Helper resolves the handler together with a converted
 * JoinSessionCallbackInfo, and the handler runs only when that lookup succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Callback for when JoinSession has completed
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnJoinSessionCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnJoinSessionCallbackInternal(/* const */ ref JoinSessionCallbackInfoInternal data);

	internal static class OnJoinSessionCallbackInternalImplementation
	{
		private static OnJoinSessionCallbackInternal s_Delegate;
		public static OnJoinSessionCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnJoinSessionCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks this static method as one native code may call back into when the code is compiled
		/// ahead of time.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnJoinSessionCallbackInternal))]
		public static void EntryPoint(/* const */ ref JoinSessionCallbackInfoInternal data)
		{
			OnJoinSessionCallback callback;
			JoinSessionCallbackInfo callbackInfo;
			// Uses the removing lookup, as do the start-session, unregister-players and
			// invite-result entry points here.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
