/*
 * Public input capping the number of search results as an unsigned integer.
 */
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	public struct SessionSearchSetMaxResultsOptions
	{
		public uint MaxSearchResults { get; set; }
	}
}
