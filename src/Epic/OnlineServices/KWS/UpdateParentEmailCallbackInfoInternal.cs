/*
 * Native layout of the parent-email update result. Get copies the result code, resolves the
 * client-data pointer back to its managed object, and converts the local-user pointer into a
 * ProductUserId.
 */
using System;

namespace Epic.OnlineServices.KWS
{
	internal struct UpdateParentEmailCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateParentEmailCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;

		public IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out UpdateParentEmailCallbackInfo other)
		{
			// Starting from default leaves any field not set below at its default value.
			other = default(UpdateParentEmailCallbackInfo);
			other.ResultCode = m_ResultCode;
			object other2;
			Helper.Get(m_ClientData, out other2);
			other.ClientData = other2;
			ProductUserId other3;
			Helper.Get<ProductUserId>(m_LocalUserId, out other3);
			other.LocalUserId = other3;
		}
	}
}
