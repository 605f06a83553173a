/*
 * Holds one permission as a native name pointer and a status, and converts it into the managed
 * PermissionStatus.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.KWS
{
	internal struct PermissionStatusInternal : IGettable<PermissionStatus>
	{
		private int m_ApiVersion;
		private System.IntPtr m_Name;
		private KWSPermissionStatus m_Status;

		/// <summary>
		/// Get ignores m_ApiVersion. It turns m_Name into a Utf8String through Helper.Get and
		/// copies m_Status unchanged.
		/// </summary>
		public void Get(out PermissionStatus other)
		{
			other = new PermissionStatus();
			Utf8String nameMarshaled;
			Helper.Get(m_Name, out nameMarshaled);
			other.Name = nameMarshaled;
			other.Status = m_Status;
		}
	}
}
