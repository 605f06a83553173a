/*
 * Freeze multiplier cheat steps, from normal up to ten times.
 */
using System;

namespace CalteRia.Menu
{
    public enum FreezeMultiplierCheatValues
    {
        Normal,
        Double,
        Triple,
        FiveTimes,
        TenTimes
    }
}
