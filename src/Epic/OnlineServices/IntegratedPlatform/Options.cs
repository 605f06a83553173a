/*
 * Groups a platform type string, management flags and a raw pointer to platform-specific init
 * options.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	public struct Options
	{
		public Utf8String Type { get; set; }

		public IntegratedPlatformManagementFlags Flags { get; set; }

		public IntPtr InitOptions { get; set; }
	}
}
