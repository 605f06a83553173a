/*
 * Names the phases of an attack; None is zero, the default for unset fields.
 */
namespace CalteRia.Combat
{
	public enum AttackPhase
	{
		None,
		Antic,
		Delivery,
		Recovery,
	}
}
