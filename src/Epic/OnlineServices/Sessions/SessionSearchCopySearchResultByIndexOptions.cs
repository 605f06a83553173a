/*
 * Public input giving the unsigned index of the search result to copy.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchCopySearchResultByIndexOptions
	{
		public uint SessionIndex { get; set; }
	}
}
