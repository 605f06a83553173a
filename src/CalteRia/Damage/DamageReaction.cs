/*
 * Reaction bits; All is PlayHurt|PlayFlash, value 3, and only PlayHurt is browsable.
 */
using System;
using System.ComponentModel;

namespace CalteRia.Damage
{
	[Flags]
	public enum DamageReaction
	{
		[Browsable(false)]
		None = 0,

		PlayHurt = 1 << 0,
		[Browsable(false)]
		PlayFlash = 1 << 1,

		[Browsable(false)]
		All = PlayHurt | PlayFlash
	}
}
