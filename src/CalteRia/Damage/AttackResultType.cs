namespace CalteRia.Damage
{
	/// <summary>
	/// Identifier for the AttackResult type.
	/// </summary>
	public enum AttackResultType
	{
		Hit = 0,
		Unaffected = 1,

		/// <summary>
		/// Values are explicit. Keep them fixed when adding new types.
		/// </summary>
		Custom = 2
	}
}
