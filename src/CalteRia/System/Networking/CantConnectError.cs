/*
 * Reasons a network connection cannot be made; Count is 5.
 */
using CalteRia.System.Input;

namespace CalteRia.System.Networking
{
	public enum CantConnectError
	{
		SignedOut,
		MissingPSPlus,
		AgeRestriction,
		SystemUpdateRequired,
		ApplicationUpdateRequired,
		Count
	}
}
