using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Object used to associate attribute data with a session
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttributeInternal']/*" />
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SessionDetailsAttributeInternal : IGettable<SessionDetailsAttribute>
	{
		/// <summary>
		/// Not copied by Get, yet it must stay first to keep the native field offsets.
		/// </summary>
		private int m_ApiVersion;
		/// <summary>
		/// The attribute data to be associated with the session.
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttribute.Data']/*" />
		private IntPtr m_Data;
		/// <summary>
		/// Visibility setting to control how this attribute should be advertised
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttribute.AdvertisementType']/*" />
		private SessionAttributeAdvertisementType m_AdvertisementType;

		public void Get(out SessionDetailsAttribute other)
		{
			other = new SessionDetailsAttribute();
			AttributeData? DataLocal;
			// m_Data points to a separate AttributeDataInternal, which is converted into the
			// nullable managed Data.
			Helper.Get<AttributeDataInternal, AttributeData>(m_Data, out DataLocal);
			other.Data = DataLocal;
			other.AdvertisementType = m_AdvertisementType;
		}
	}
}
