/*
 * Flags choosing which asset pack parts to enable; Default sets all three bits (7).
 */
using System;
using CalteRia.Content;
using CalteRia.System.Scripting;

namespace CalteRia.System.AssetPacks
{
    [Flags]
    public enum AssetPackEnableFlags
    {
        Content = 1 << 0,
        Sound = 1 << 1,
        Voice = 1 << 2,
        Default = Content | Sound | Voice
    }
}
