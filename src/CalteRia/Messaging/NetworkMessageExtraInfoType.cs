namespace CalteRia.Messaging
{
	/// <summary>
	/// enumeration of types for a message
	/// </summary>
    public enum NetworkMessageExtraInfoType
    {
        /// <summary>
        /// Tells the receiver how to read the extra payload; None means none is attached.
        /// </summary>
        None,
        Integer,
        Float,
        Vector2,
        Vector3,
        GameObject,
        AttackResult,
        RoomExit,
        Cheat,

        /// <summary>
        /// Marks a game-defined payload type.
        /// </summary>
        Custom,
    }
}
