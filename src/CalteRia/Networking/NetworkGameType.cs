namespace CalteRia.Networking
{
    /// <summary>
    /// The different lobby/main menu matchmaking options for lobby access/privacy
    /// </summary>
    public enum NetworkGameType
    {
        /// <summary>
        /// Count is the number of access options, usable as a loop bound.
        /// </summary>
        Private,
        Friends,
        Public,
        Count
    }
}
