using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// An event to receive a callback when ready
	/// 
	/// @return Final status of the EndSession command
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnEndSessionCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnEndSessionCallbackInternal(/* const */ ref EndSessionCallbackInfoInternal data);

	internal static class OnEndSessionCallbackInternalImplementation
	{
		private static OnEndSessionCallbackInternal s_Delegate;
		public static OnEndSessionCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnEndSessionCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnEndSessionCallbackInternal))]
		public static void EntryPoint(/* const */ ref EndSessionCallbackInfoInternal data)
		{
			OnEndSessionCallback callback;
			EndSessionCallbackInfo callbackInfo;
			// Removing the handler on lookup means one EndSession request gets one handler call;
			// unmatched data is ignored.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
