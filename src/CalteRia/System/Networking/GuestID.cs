/*
 * Bit flags for the main player and five guests, so several can be combined; All covers bits 0-5
 * (63) and None is 0.
 */
using System;
using Microsoft.Xna.Framework.Input;
using CalteRia.Game;
using CalteRia.System.Input;
using Syriren.System.Input;

namespace CalteRia.System.Networking
{
    [Flags]
    public enum GuestID
    {
        Main = 1 << 0,
        One = 1 << 1,
        Two = 1 << 2,
        Three = 1 << 3,
        Four = 1 << 4,
        Five = 1 << 5,
        All = Main | One | Two | Three | Four | Five,
        None = 0
    }
}
