namespace CalteRia.Helper
{
    /// <summary>Build-wide settings of the engine.</summary>
    public static class Constants
    {
        /// <summary>When set, every context loads through the global content manager instead of its own.</summary>
        public const bool ONECONTENTMANAGER = false;

        /// <summary>The subfolder of the content's PLATFORM folders used by this build.</summary>
        public const string PlatformName = "Desktop";
    }
}
