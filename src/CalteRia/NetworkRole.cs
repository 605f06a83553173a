/*
 * Network roles an object may hold; None is zero, the default.
 */
namespace CalteRia
{
	public enum NetworkRole
	{
		None,
		Authority,
		SimulatedProxy,
		AutonomousProxy,
		SharedAuthority
	}
}
