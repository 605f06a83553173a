namespace CalteRia.Networking
{
	/// <summary>
	/// The comparison operators used in lobby searches
	/// </summary>
	public enum NetworkFindComparion
	{
		/// <summary>
		/// Operator applied when matching a lobby field against a search value.
		/// </summary>
		Equal,
		Notequal,
		Greaterthan,
		Greaterthanorequal,
		Lessthan,
		Lessthanorequal,
		Distance,
		Anyof,
		Notanyof,
		Oneof,
		Notoneof,
		Contains
	}
}
