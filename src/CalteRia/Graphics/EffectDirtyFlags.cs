/*
 * Internal dirty bits for effect parameters; All is -1, which sets every bit.
 */
using System;

namespace CalteRia.Graphics
{
	[Flags]
	internal enum EffectDirtyFlags
	{
		WorldViewProj = 0x1,
		World = 0x2,
		EyePosition = 0x4,
		MaterialColor = 0x8,
		Fog = 0x10,
		FogEnable = 0x20,
		AlphaTest = 0x40,
		ShaderIndex = 0x80,
		All = -1
	}
}
