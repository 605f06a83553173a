/*
 * Bit flags for damage options, combinable with bitwise OR.
 */
using System;

namespace Syriren.Damage
{
    [Flags]
    public enum DamageFlag
    {
        None = 0,
        AlwaysHurt = 1,
        NoHurtState = 2
    }
}
