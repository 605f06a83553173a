/*
 * Public input giving a search parameter attribute and how it is compared.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchSetParameterOptions
	{
		public AttributeData? Parameter { get; set; }
		public ComparisonOp ComparisonOp { get; set; }
	}
}
