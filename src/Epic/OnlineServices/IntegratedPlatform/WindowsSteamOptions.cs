/*
 * Has the same shape as Options, but carries typed, optional Steam init options instead of a raw
 * pointer.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	public struct WindowsSteamOptions
	{
		public Utf8String Type { get; set; }

		public IntegratedPlatformManagementFlags Flags { get; set; }

		public WindowsSteamOptionsInitOptions? InitOptions { get; set; }
	}
}
