/*
 * Maps a linear progress value through easing curves and scales it into ranges. EasingType selects
 * a curve family through three switch methods for the in, out and in-out shapes, and these call
 * the nested classes. Ease picks the in or out shape from the sign of acceleration and blends it
 * with the raw step by its magnitude. The start/end overloads turn an eased alpha into a value
 * between two endpoints. Everything here is static and keeps no state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CalteRia.Helper
{
    public static class Easing
    {
        /// <summary>
        /// The sign of acceleration picks the curve: positive eases in, negative eases out, and
        /// zero leaves the step unchanged. Its magnitude is passed to SyrirenMath.Lerp as the
        /// weight between the raw step and the eased value. With acceleration 0, both ends of that
        /// blend are linearStep.
        /// </summary>
        public static float Ease(double linearStep, float acceleration, EasingType type)
        {
            float easeResult;

            if (acceleration > 0)
            {
                easeResult = EaseIn(linearStep, type);
            }
            else if (acceleration < 0)
            {
                easeResult = EaseOut(linearStep, type);
            }
            else
            {
                easeResult = (float)linearStep;
            }

            double linearInfluence = Math.Abs(acceleration);
            return SyrirenMath.Lerp(linearStep, easeResult, linearInfluence);
        }

        #region Single Easing
        /// <summary>
        /// Scales an eased alpha into the start..end range. For example, start 10, end 20, step 0.5
        /// with Quadratic gives alpha 0.25 and returns 12.5. An end below start moves downward the
        /// same way.
        /// </summary>
        public static float EaseIn(double start, double end, double linearStep, EasingType type)
        {
            float easedAlpha = EaseIn(linearStep, type);
            double relativeChange = (end - start) * easedAlpha;
            return (float)(start + relativeChange);
        }

        public static float EaseOut(double start, double end, double linearStep, EasingType type)
        {
            float easedAlpha = EaseOut(linearStep, type);
            double relativeChange = (end - start) * easedAlpha;
            return (float)(start + relativeChange);
        }

        /// <summary>
        /// Uses the same range scaling, but the alpha comes from the split curve below, so the
        /// first half follows easeInType and the second half follows easeOutType.
        /// </summary>
        public static float EaseInOut(double start, double end, double linearStep, EasingType easeInType, EasingType easeOutType)
        {
            float easedAlpha = EaseInOut(linearStep, easeInType, easeOutType);
            double relativeChange = (end - start) * easedAlpha;
            return (float)(start + relativeChange);
        }

        /// <summary>
        /// Returns the accelerating half of the chosen curve. Step jumps from 0 to 1 at 0.5, and
        /// 0.5 itself already gives 1.
        /// </summary>
        public static float EaseIn(double linearStep, EasingType type)
        {
            switch (type)
            {
                case EasingType.Step:
                    return ((linearStep < 0.5) ? 0 : 1);

                case EasingType.Linear:
                    return (float)linearStep;

                case EasingType.Sine:
                    return Sine.EaseIn(linearStep);

                case EasingType.Quadratic:
                    return Power.EaseIn(linearStep, 2);

                case EasingType.Cubic:
                    return Power.EaseIn(linearStep, 3);

                case EasingType.Quartic:
                    return Power.EaseIn(linearStep, 4);

                case EasingType.Quintic:
                    return Power.EaseIn(linearStep, 5);

                case EasingType.Elastic:
                    return Elastic.EaseIn(linearStep);

                case EasingType.Bounce:
                    return Bounce.EaseIn(linearStep);

                case EasingType.Back:
                    return Back.EaseIn(linearStep);

                default:
                    return Power.EaseIn(linearStep, 2); //same as 'quadratic'
            }
        }

        public static float EaseOut(double linearStep, EasingType type)
        {
            switch (type)
            {
                case EasingType.Step:
                    return ((linearStep < 0.5) ? 0 : 1);

                case EasingType.Linear:
                    return (float)linearStep;

                case EasingType.Sine:
                    return Sine.EaseOut(linearStep);

                case EasingType.Quadratic:
                    return Power.EaseOut(linearStep, 2);

                case EasingType.Cubic:
                    return Power.EaseOut(linearStep, 3);

                case EasingType.Quartic:
                    return Power.EaseOut(linearStep, 4);

                case EasingType.Quintic:
                    return Power.EaseOut(linearStep, 5);

                case EasingType.Elastic:
                    return Elastic.EaseOut(linearStep);

                case EasingType.Bounce:
                    return Bounce.EaseOut(linearStep);

                case EasingType.Back:
                    return Back.EaseOut(linearStep);

                default:
                    return Power.EaseOut(linearStep, 2); //same as 'quadratic'
            }
        }

        /// <summary>
        /// Chooses which type's full in-out curve to sample by the half that the step falls in,
        /// rather than building a new curve. At 0.25 it returns easeInType's in-out value, and at
        /// 0.75 it returns easeOutType's. Every type except Step gives 0.5 at the midpoint, so such
        /// pairs join without a jump.
        /// </summary>
        public static float EaseInOut(double linearStep, EasingType easeInType, EasingType easeOutType)
        {
            if (linearStep < 0.5)
            {
                return EaseInOut(linearStep, easeInType);
            }
            else
            {
                return EaseInOut(linearStep, easeOutType);
            }
        }

        public static float EaseInOut(double linearStep, EasingType type)
        {
            switch (type)
            {
                case EasingType.Step:
                    return ((linearStep < 0.5) ? 0 : 1);

                case EasingType.Linear:
                    return (float)linearStep;

                case EasingType.Sine:
                    return Sine.EaseInOut(linearStep);

                case EasingType.Quadratic:
                    return Power.EaseInOut(linearStep, 2);

                case EasingType.Cubic:
                    return Power.EaseInOut(linearStep, 3);

                case EasingType.Quartic:
                    return Power.EaseInOut(linearStep, 4);

                case EasingType.Quintic:
                    return Power.EaseInOut(linearStep, 5);

                case EasingType.Elastic:
                    return Elastic.EaseInOut(linearStep);

                case EasingType.Bounce:
                    return Bounce.EaseInOut(linearStep);

                case EasingType.Back:
                    return Back.EaseInOut(linearStep);

                default:
                    return Power.EaseInOut(linearStep, 2); //same as 'quadratic'
            }
        }
        #endregion

        /// <summary>
        /// These are sine waves inside an exponential envelope of base 2. The factor 13·π/2 makes
        /// the sine equal 1 at p = 1, so EaseIn lands on 2^0 · 1 = 1 and EaseOut starts at -1 + 1 =
        /// 0.
        /// </summary>
        public static class Elastic
        {
            public static float EaseIn(double p)
            {
                return (float)(
                       Math.Sin(13 * (0.5 * Math.PI) * p)
                     * Math.Pow(2, 10 * (p - 1)));
            }

            public static float EaseOut(double p)
            {
                return (float)(
                        Math.Sin(-13 * (0.5 * Math.PI) * (p + 1))
                      * Math.Pow(2, -10 * p)
                       + 1);
            }

            /// <summary>
            /// The halves are EaseIn(2p) scaled by 0.5, and EaseOut(2p - 1) scaled by 0.5 and
            /// lifted by 0.5. At p = 0.5 both give 0.5.
            /// </summary>
            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    return (float)(
                        0.5
                      * Math.Sin(13 * (0.5 * Math.PI) * (2 * p))
                      * Math.Pow(2, 10 * ((2 * p) - 1)));
                }
                else
                {
                    return (float)(
                        0.5 *
                         (Math.Sin(-13 * (0.5 * Math.PI) * ((2 * p - 1) + 1))
                        * Math.Pow(2, -10 * (2 * p - 1))
                         + 2));
                }
            }
        }

        public static class Back
        {
            /// <summary>
            /// The sine term dips below zero early on, which gives the overshoot; at p=1 it gives 1
            /// - sin(pi), which is 1.
            /// </summary>
            public static float EaseIn(double p)
            {
                return (float)(
                        (p * p * p)
                      - (p * Math.Sin(p * Math.PI)));
            }

            /// <summary>
            /// Mirrors EaseIn by running it on 1 - p and flipping the result, so the overshoot
            /// lands past 1 near the end instead of below 0 at the start. Because f is a float, the
            /// input is rounded to single precision first.
            /// </summary>
            public static float EaseOut(double p)
            {
                float f = (float)(1 - p);
                return (float)(1
                  - (f * f * f - f * Math.Sin(f * Math.PI)));
            }

            /// <summary>
            /// At p = 0.5 both branches give 0.5: the first with f = 2p = 1, and the second with f
            /// = 2 - 2p = 1.
            /// </summary>
            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    float f = (float)(2 * p);
                    return (float)(0.5
                      * (f * f * f - f * Math.Sin(f * Math.PI)));
                }
                else
                {
                    float f = (float)(1 - (2 * p - 1));
                    return (float)(0.5
                      * (1 - (f * f * f - f * Math.Sin(f * Math.PI)))
                      + 0.5);
                }
            }
        }

        public static class Bounce
        {
            /// <summary>
            /// Reflects EaseOut through the point (0.5, 0.5), so the bounces come at the start.
            /// </summary>
            public static float EaseIn(double p)
            {
                return 1 - EaseOut(1 - p);
            }

            /// <summary>
            /// Four parabolic arcs each end at 1. The first rises from 0 to 1 at 4/11. The second
            /// dips to 0.7 at 6/11 and returns to 1 at 8/11. The third dips to about 0.91 before
            /// 0.9, and the last dips to about 0.97 and ends at 1 when p = 1.
            /// </summary>
            public static float EaseOut(double p)
            {
                if (p < (4 / 11f))
                {
                    return (float)(121 * p * p) / 16;
                }
                else if (p < (8 / 11f))
                {
                    return (float)(363 / 40f * p * p - 99 / 10f * p + 17 / 5f);
                }
                else if (p < (9 / 10f))
                {
                    return (float)(4356 / 361f * p * p - 35442 / 1805f * p + 16061 / 1805f);
                }
                else
                {
                    return (float)(54 / 5f * p * p - 513 / 25f * p + 268 / 25f);
                }
            }

            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    return 0.5f * EaseIn(p * 2);
                }
                else
                {
                    return (0.5f * EaseOut(p * 2 - 1)) + 0.5f;
                }
            }
        }

        /// <summary>
        /// EaseIn equals 1 - cos(s·π/2), written as a shifted sine. EaseInOut equals (1 - cos(s·π))
        /// / 2, which gives 0.5 at s = 0.5.
        /// </summary>
        public static class Sine
        {
            public static float EaseIn(double s)
            {
                return (float)Math.Sin(s * MathHelper.PiOver2 - MathHelper.PiOver2) + 1;
            }

            public static float EaseOut(double s)
            {
                return (float)Math.Sin(s * MathHelper.PiOver2);
            }

            public static float EaseInOut(double s)
            {
                return (float)(Math.Sin(s * MathHelper.Pi - MathHelper.PiOver2) + 1) / 2;
            }
        }

        public static class Power
        {
            public static float EaseIn(double s, int power)
            {
                return (float)Math.Pow(s, power);
            }

            /// <summary>
            /// Flips the power curve around (1, 1) using (s - 1)^power, and the sign corrects for
            /// odd or even powers. For power 2 at s = 0.5: -1 · (0.25 - 1) = 0.75. For power 3: 1 ·
            /// (-0.125 + 1) = 0.875. Both give 0 at s = 0 and 1 at s = 1.
            /// </summary>
            public static float EaseOut(double s, int power)
            {
                var sign = power % 2 == 0 ? -1 : 1;
                return (float)(sign * (Math.Pow(s - 1, power) + sign));
            }

            /// <summary>
            /// Doubling s makes the input span 0..2. Below 1 the result is half the in-curve; above
            /// 1 it is the curve mirrored around (2, 1). For power 2 at input 0.75: s = 1.5, so
            /// -0.5 · (0.25 - 2) = 0.875.
            /// </summary>
            public static float EaseInOut(double s, int power)
            {
                s *= 2;
                if (s < 1)
                {
                    return EaseIn(s, power) / 2;
                }
                else
                {
                    int sign = power % 2 == 0 ? -1 : 1;
                    return (float)(sign / 2.0 * (Math.Pow(s - 2, power) + sign * 2));
                }
            }
        }
    }
}
