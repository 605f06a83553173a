using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CalteRia
{
    /// <summary>The platform this build runs on and which platforms it plays online with.</summary>
    public static class PlatformsExtraInfo
    {
        /// <summary>The platforms this one plays with when cross-play is off.</summary>
        public static readonly List<Platforms> NormalCrossPlay = new List<Platforms> { Platforms.PC };

        /// <summary>The group of platforms that share lobbies when cross-play is off: the desktop ones.</summary>
        public static int CrossPlayCategory => 0;

        public static Platforms GetCurrentPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Platforms.Windows;
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? Platforms.Mac : Platforms.Linux;
        }

        /// <summary>What a lobby's bucket id must name for this device to join it.</summary>
        public static string CurrentDeviceBucketID => GetCurrentPlatform().ToString();

        /// <summary>The animation of the platform icons that shows the platform.</summary>
        public static string GetPlatformIcon(Platforms platform)
        {
            if ((platform & Platforms.Epic) != 0)
                return "Epic";
            if ((platform & Platforms.Steam) != 0)
                return "Steam";
            if ((platform & Platforms.PC) != 0)
                return "PC";
            return platform.ToString();
        }
    }
}
