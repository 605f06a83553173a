/*
 * Wraps an optional Options value to pass to the container's generic Add overload.
 */
namespace Epic.OnlineServices.IntegratedPlatform
{
	public struct IntegratedPlatformOptionsContainerAddOptions
	{
		public Options? Options { get; set; }
	}
}
