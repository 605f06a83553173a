/*
 * Easing choices: a direction (in, out, or both) and a curve family running from step and linear
 * through polynomial degrees to elastic, back and bounce.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using CalteRia.System.Input;

namespace Syriren.System.Helper
{
    public enum EasingDirection
    {
        In,
        Out,
        InOut,
    }

    public enum EasingType
    {
        Step,
        Linear,
        Sine,
        Quadratic,
        Cubic,
        Quartic,
        Quintic,
        Elastic,
        Back,
        Bounce
    }
}
