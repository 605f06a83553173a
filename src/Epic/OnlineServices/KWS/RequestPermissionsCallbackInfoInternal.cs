/*
 * Holds the native result of a permission request and converts it into the managed
 * RequestPermissionsCallbackInfo.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal struct RequestPermissionsCallbackInfoInternal : ICallbackInfoInternal, IGettable<RequestPermissionsCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;

		/// <summary>
		/// Exposes the raw client-data pointer unconverted, whereas Get turns it into an object.
		/// </summary>
		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		/// <summary>
		/// Copies the result code directly, then converts the client-data pointer and the
		/// local-user pointer through the Helper.Get overloads.
		/// </summary>
		public void Get(out RequestPermissionsCallbackInfo other)
		{
			other = new RequestPermissionsCallbackInfo();
			other.ResultCode = m_ResultCode;
			object clientDataMarshaled;
			Helper.Get(m_ClientData, out clientDataMarshaled);
			other.ClientData = clientDataMarshaled;
			ProductUserId localUserIdMarshaled;
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserIdMarshaled);
			other.LocalUserId = localUserIdMarshaled;
		}
	}
}
