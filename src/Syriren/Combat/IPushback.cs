/*
 * Knockback contract: set up pushback either from an attack result or from an impulse with a
 * normal, apply it with an instigator, and handle mirrored pushback from an initial speed.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;

namespace Syriren.Combat
{
	public interface IPushback
	{
		#region initialize

		void InitializePushback(AttackResult result);

		void InitializePushback(Impulse impulse, Vector3 normal);

		void ApplyPushback(GameObject2d instigator);



		#endregion

		#region mirrored

		bool CanPushbackBeMirrored { get; }

		void ApplyMirroredPushback(Vector3 initialSpeed);

		void ResetMirroredPushback();

		#endregion
	}
}
