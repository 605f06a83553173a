/*
 * Damage flag bits combinable with bitwise OR; None, value zero, sets none.
 */
using System;

namespace CalteRia.Damage
{
	[Flags]
	public enum DamageFlag
	{
		None = 0,
		AlwaysHurt = 1 << 0,
		CustomHurt = 1 << 1,
		NoImmediateDamage = 1 << 2
	}
}
