/*
 * Pushback is set up from either an AttackResult or an Impulse with a normal, applied against an
 * instigating GameObject2d, and, where allowed, mirrored from an initial speed and reset.
 */
using Microsoft.Xna.Framework;
using CalteRia.Damage;
using CalteRia.Data;

namespace CalteRia.Combat
{
    public interface IPushback
    {
        void InitializePushback(AttackResult result);
        void InitializePushback(Impulse impulse, Vector3 normal);
        void ApplyPushback(GameObject2d instigator);

        bool CanPushbackBeMirrored { get; }
        void ApplyMirroredPushback(Vector3 initialSpeed);
        void ResetMirroredPushback();
    }
}
