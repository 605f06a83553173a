/*
 * Receives the native completion of a player behavior report and forwards it to the managed
 * callback. The lazily built delegate is kept in a static field so it stays reachable. EntryPoint
 * invokes the registered callback only when Helper.TryGetAndRemoveCallback finds it and converts
 * the data.
 */
namespace Epic.OnlineServices.Reports
{
	internal static class OnSendPlayerBehaviorReportCompleteCallbackInternalImplementation
	{
		private static OnSendPlayerBehaviorReportCompleteCallbackInternal s_Delegate;

		public static OnSendPlayerBehaviorReportCompleteCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSendPlayerBehaviorReportCompleteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSendPlayerBehaviorReportCompleteCallbackInternal))]
		public static void EntryPoint(ref SendPlayerBehaviorReportCompleteCallbackInfoInternal data)
		{
			OnSendPlayerBehaviorReportCompleteCallback Delegate;
			SendPlayerBehaviorReportCompleteCallbackInfo Callback;
			if (Helper.TryGetAndRemoveCallback<SendPlayerBehaviorReportCompleteCallbackInfoInternal, OnSendPlayerBehaviorReportCompleteCallback, SendPlayerBehaviorReportCompleteCallbackInfo>(ref data, out Delegate, out Callback))
			{
				Delegate(ref Callback);
			}
		}
	}
}
