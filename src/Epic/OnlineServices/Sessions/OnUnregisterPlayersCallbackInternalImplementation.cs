/*
 * Delivers the result of an unregister-players request from native code to the managed handler.
 * EntryPoint hands the raw info to Helper, which resolves the handler and builds an
 * UnregisterPlayersCallbackInfo, and the handler is called only when that lookup succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Callback function for @ref SessionsInterface.UnregisterPlayers
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnUnregisterPlayersCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnUnregisterPlayersCallbackInternal(/* const */ ref UnregisterPlayersCallbackInfoInternal data);

	internal static class OnUnregisterPlayersCallbackInternalImplementation
	{
		/// <summary>
		/// Holds one delegate instance, assigned the first time Delegate is read.
		/// </summary>
		private static OnUnregisterPlayersCallbackInternal s_Delegate;
		public static OnUnregisterPlayersCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUnregisterPlayersCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks the method as callable from native code when compiled ahead of time.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnUnregisterPlayersCallbackInternal))]
		public static void EntryPoint(/* const */ ref UnregisterPlayersCallbackInfoInternal data)
		{
			OnUnregisterPlayersCallback callback;
			UnregisterPlayersCallbackInfo callbackInfo;
			// Uses the removing lookup, like the other request completions here.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
