namespace CalteRia
{
    /// <summary>
    /// Base type for every debug options group. Derived groups add bool or string switches, and
    /// Enabled gates them all.
    /// </summary>
    public abstract class DebugSettingsCategory
    {
        /// <summary>
        /// Protected so that only derived categories can be created. All fields keep their default
        /// values, so Enabled starts as false.
        /// </summary>
        protected DebugSettingsCategory()
        {

        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DebugSettingsCategory"/> is enabled.
        /// A value of false disabled all the settings in the category.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Enabled { get; set; }
    }
}
