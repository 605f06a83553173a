/*
 * Flag bits for content, sound and voice packs; Default sets all three, value 7.
 */
using System;

namespace CalteRia.AssetPacks
{
	[Flags]
	public enum AssetPackEnableFlags
	{
		None = 0,
		Content = 1 << 0,
		Sound = 1 << 1,
		Voice = 1 << 2,

		Default = Content | Sound | Voice		
	}
}
