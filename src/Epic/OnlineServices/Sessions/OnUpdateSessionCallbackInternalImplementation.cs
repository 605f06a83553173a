using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// An event to receive a callback when ready
	/// 
	/// @param Assigned to the callback during the UpdateSession call <see cref="SessionsInterface.UpdateSession" />
	/// 
	/// @return See final UpdateSession error code <see cref="SessionsInterface.UpdateSession" />
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.OnUpdateSessionCallbackInternal']/*" />
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate void OnUpdateSessionCallbackInternal(/* const */ ref UpdateSessionCallbackInfoInternal data);

	internal static class OnUpdateSessionCallbackInternalImplementation
	{
		/// <summary>
		/// Static storage roots the delegate, since native code keeps only its function pointer and
		/// the collector cannot see that.
		/// </summary>
		private static OnUpdateSessionCallbackInternal s_Delegate;
		public static OnUpdateSessionCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUpdateSessionCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUpdateSessionCallbackInternal))]
		public static void EntryPoint(/* const */ ref UpdateSessionCallbackInfoInternal data)
		{
			OnUpdateSessionCallback callback;
			UpdateSessionCallbackInfo callbackInfo;
			// Completion handler is found and unregistered in one step, so it runs at most once
			// per UpdateSession call.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
