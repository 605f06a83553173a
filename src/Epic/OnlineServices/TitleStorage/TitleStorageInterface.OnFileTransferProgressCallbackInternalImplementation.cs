/*
 * Routes native file-transfer progress reports to the managed OnFileTransferProgressCallback
 * through one lazily created delegate; EntryPoint looks up the handler with TryGetStructCallback
 * and calls it only when the lookup succeeds.
 */
using System;
using AOT;

namespace Epic.OnlineServices.TitleStorage
{
	internal static class OnFileTransferProgressCallbackInternalImplementation
	{
		private static OnFileTransferProgressCallbackInternal s_Delegate;
		public static OnFileTransferProgressCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnFileTransferProgressCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// The attribute lets AOT runtimes expose this static method to native code as a function
		/// pointer.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnFileTransferProgressCallbackInternal))]
		public static void EntryPoint(ref FileTransferProgressCallbackInfoInternal data)
		{
			OnFileTransferProgressCallback callback;
			FileTransferProgressCallbackInfo callbackInfo;

			if (Helper.TryGetStructCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
