using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// An event to receive a callback when that's available
	/// 
	/// @param Assigned to the callback during the DestroySession call <see cref="SessionsInterface.DestroySession" />
	/// 
	/// @return See final DestroySession error code <see cref="SessionsInterface.DestroySession" />
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnDestroySessionCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnDestroySessionCallbackInternal(/* const */ ref DestroySessionCallbackInfoInternal data);

	/// <summary>
	/// Routes native DestroySession completions to the managed handler registered for that request.
	/// </summary>
	internal static class OnDestroySessionCallbackInternalImplementation
	{
		/// <summary>
		/// Held in a static field so the delegate is never collected while native code keeps its
		/// function pointer.
		/// </summary>
		private static OnDestroySessionCallbackInternal s_Delegate;
		public static OnDestroySessionCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnDestroySessionCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDestroySessionCallbackInternal))]
		public static void EntryPoint(/* const */ ref DestroySessionCallbackInfoInternal data)
		{
			OnDestroySessionCallback callback;
			DestroySessionCallbackInfo callbackInfo;
			// A completion arrives once, so the handler is taken and removed together; with no
			// match, nothing runs.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
