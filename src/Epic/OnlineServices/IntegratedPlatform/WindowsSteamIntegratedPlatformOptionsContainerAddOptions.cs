/*
 * Wraps an optional WindowsSteamOptions value for the Windows Steam Add overload.
 */
namespace Epic.OnlineServices.IntegratedPlatform
{
	public struct WindowsSteamIntegratedPlatformOptionsContainerAddOptions
	{
		public WindowsSteamOptions? Options { get; set; }
	}
}
