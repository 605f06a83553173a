/*
 * Guest slot bit flags, Main plus five guests; All combines the six bits, 63.
 */
using System;

namespace CalteRia.Networking
{
	[Flags]
	public enum GuestID
	{
		Main = 1 << 0,
		One = 1 << 1,
		Two = 1 << 2,
		Three = 1 << 3,
		Four = 1 << 4,
		Five = 1 << 5,
		All = (Main | One | Two | Three | Four | Five),
		None = 0
	}
}
