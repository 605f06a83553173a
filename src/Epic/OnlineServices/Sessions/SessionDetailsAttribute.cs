using System;

namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Object used to associate attribute data with a session
	/// </summary>
	/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttribute']/*" />
	public struct SessionDetailsAttribute
	{
		/// <summary>
		/// The attribute data to be associated with the session.
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttribute.Data']/*" />
		public AttributeData? Data { get; set; }

		/// <summary>
		/// Visibility setting to control how this attribute should be advertised
		/// </summary>
		/// <include file="../../ApiDocs/Docs.xml" path="docs/member[@name='SessionsInterface.SessionDetailsAttribute.AdvertisementType']/*" />
		public SessionAttributeAdvertisementType AdvertisementType { get; set; }
	}
}
