/*
 * Game speed cheat settings, from double through slower steps to stopped.
 */
using System;

namespace CalteRia.Menu
{
    public enum GameSpeedCheatValues
    {
        Normal,
        Double,
        Half,
        Slow,
        SuperSlow,
        UltraSlow,
        Stop
    }
}
