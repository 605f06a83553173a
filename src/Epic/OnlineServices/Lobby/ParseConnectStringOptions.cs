/*
 * Holds the connect string that is passed in for parsing.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct ParseConnectStringOptions
	{
		public Utf8String ConnectString { get; set; }
	}
}
