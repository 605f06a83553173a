namespace CalteRia.Networking
{
	/// <summary>
	/// An enumeration type that indicates the reason behind why a player object is 
	/// telling a grabbable game object to handoff ownership.
	/// </summary>
	public enum AuthorityHandoffReason
    {
		/// <summary>
		/// Default indicator that no reason is specified for an auth handoff.
		/// </summary>
		None,

		/// <summary>
		/// Indicates that the reason for an auto handoff has been acknowledged.
		/// </summary>
		AcceptHandoff,

		/// <summary>
		/// Indicates that the reason for an auto handoff has been refused.
		/// </summary>
		RefuseHandoff,

		/// <summary>
		/// Indicates that an auth handoff occured because of a grab operation.
		/// </summary>
		Grab
    }
}
