namespace CalteRia.Networking
{
    /// <summary>
    /// The reasons players can chose to report other players on the player profile screen
    /// </summary>
    public enum ReportReason
    {
        /// <summary>
        /// Reasons shown on the profile screen; Other is the catch-all.
        /// </summary>
        Cheating,
        Exploiting,
        OffensiveProfile,
        Scamming,
        Spamming,
        Other
    }
}
