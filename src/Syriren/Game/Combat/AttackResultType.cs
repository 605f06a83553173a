namespace Syriren.Game.Combat
{
    /// <summary>
    /// The type of an attack result
    /// </summary>
    public enum AttackResultType
    {
        /// <summary>
        /// Hit is zero, so a default-initialised result reads as Hit.
        /// </summary>
        Hit,
        Unaffected,
        Custom
    }
}
