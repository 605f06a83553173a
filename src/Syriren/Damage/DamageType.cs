namespace Syriren.Damage
{
    /// <summary>
    /// Defines the type of damage done when a projectile hits an entity.
    /// </summary>
    public enum DamageType
    {
        /// <summary>
        /// Normal damage.
        /// </summary>
        Normal      = 0,

        /// <summary>
        /// Pierces the enemy without destroying the particle.
        /// </summary>
        Pierce      = 1
    }
}
