namespace CalteRia.Scene {
    /// <summary>
    ///     A special layer may be one of these types.
    /// </summary>
    public enum SpecialLayerType {
        /// <summary>
        /// None marks a layer with no special behaviour.
        /// </summary>
        None,

        Creep,

        Infested,

        Laser,

        Spikes
    }
}
