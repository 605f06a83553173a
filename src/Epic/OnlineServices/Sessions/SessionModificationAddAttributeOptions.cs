/*
 * Public inputs for adding one session attribute, with how widely it is advertised.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionModificationAddAttributeOptions
	{
		public AttributeData? SessionAttribute { get; set; }
		public SessionAttributeAdvertisementType AdvertisementType { get; set; }
	}
}
