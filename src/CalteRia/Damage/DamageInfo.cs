using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Data;

namespace CalteRia.Damage
{
    /// <summary>What an attack box does to what it hits.</summary>
    [SyrirenSerializable]
    public class DamageInfo
    {
        public int Damage { get; set; }
        public DamageFlag Flags { get; set; }

        /// <summary>The push given to the victim, along the hit's normal.</summary>
        public Impulse PushbackImpulse { get; set; }
    }

    /// <summary>The outcome of an attack on one victim.</summary>
    public class AttackResult
    {
        public AttackResult(AttackResultType type, DamageInfo damageInfo, Vector3 normal)
        {
            Type = type;
            DamageInfo = damageInfo;
            Normal = normal;
        }

        public AttackResultType Type { get; }
        public DamageInfo DamageInfo { get; }

        /// <summary>The direction from the attacker to the victim.</summary>
        public Vector3 Normal { get; }
    }
}
