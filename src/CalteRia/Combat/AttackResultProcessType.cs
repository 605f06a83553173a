/*
 * Three ways an attack result may be processed; Local is zero, the default.
 */
namespace CalteRia.Combat
{
	public enum AttackResultProcessType
	{
		Local,
		NetworkActor,
		NetworkMessage
	}
}
