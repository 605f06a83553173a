/*
 * Sequential, 8-byte-packed mirror of the native show-native-profile result; Get builds the public
 * ShowNativeProfileCallbackInfo, resolving each pointer field through Helper.Get into a managed
 * object or EpicAccountId.
 */
using System;
using System.Runtime.InteropServices;


namespace Epic.OnlineServices.UI
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ShowNativeProfileCallbackInfoInternal : ICallbackInfoInternal, IGettable<ShowNativeProfileCallbackInfo>
	{
		/// <summary>
		/// Field order and types define the native layout, so reordering or resizing them would
		/// misread the data.
		/// </summary>
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_TargetUserId;

		public IntPtr ClientDataPointer { get { return m_ClientData; } }

		public void Get(out ShowNativeProfileCallbackInfo other)
		{
			other = new ShowNativeProfileCallbackInfo();
			other.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object ClientData);
			other.ClientData = ClientData;
			Helper.Get(m_LocalUserId, out EpicAccountId LocalUserId);
			other.LocalUserId = LocalUserId;
			Helper.Get(m_TargetUserId, out EpicAccountId TargetUserId);
			other.TargetUserId = TargetUserId;
		}
	}
}
