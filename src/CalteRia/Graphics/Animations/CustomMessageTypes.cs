/*
 * Custom animation message kinds; Count, Custom and None all equal 8, one past the last real type.
 */
using CalteRia.Combat;

namespace CalteRia.Graphics.Animations
{
	public enum CustomMessageTypes
	{
		Spawn,
		CombatReaction,
		ThrowReaction,
		ShakeObject,
		ActivateSpawner,
		CameraShake,
		PlayfieldFlash,
		ActivateTriggerHandle,

		Count,
		Custom = Count,
		None = Count
	}
}
