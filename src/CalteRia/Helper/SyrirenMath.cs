using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Text;
using System.Collections.Generic;
using CalteRia.Physic;
using CalteRia.Types;
using CalteRia.GameObject;
using CalteRia.Data;
using System.Linq;

namespace CalteRia.Helper
{
    public static class SyrirenMath
    {
        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public const float Tau = (float)Math.PI * 2;
        public static readonly float SqrtTwoOverTwo = (float)Math.Sqrt(2) / 2f;
        public const float ThreeQuarterTau = (float)Math.PI * 1.5f;
        public const float HalfTau = (float)Math.PI;
        public const float QuarterTau = (float)Math.PI / 2;
        public const float EighthTau = (float)Math.PI / 4;
        public const float SixteenthTau = (float)Math.PI / 8f;
        public const float ThirtysecondthTau = (float)Math.PI / 16f;

        static MersenneTwister _random = new MersenneTwister();

        static double[] _goldenRandomSequence = new double[100];
        static int _goldenRandomSequenceIndex = _goldenRandomSequence.Length;

        public static System.Random DefaultRandomizer => _random;

        /// <summary>
        /// Replaces the shared generator. References previously taken from DefaultRandomizer keep
        /// using the old instance.
        /// </summary>
        public static void Randomize(int seed)
        {
            _random = new MersenneTwister(seed);
            _log.Info("New random seed set to {0}", seed);
        }

        /// <summary>
        /// Keeps the sign of the input, for example -1.25 gives -0.25.
        /// </summary>
        public static float GetDecimals(float value)
        {
            return value - (float)System.Math.Truncate(value);
        }

        /// <summary>
        /// Stable across processes and runs, unlike string.GetHashCode. Even-indexed chars feed
        /// hash1 and odd-indexed chars feed hash2, each mixed as h*33 ^ c. All arithmetic wraps
        /// because of unchecked. A null string throws. An empty string skips the loop and returns
        /// the seeded combination.
        /// </summary>
        public static int GetDeterministicHashCode(this string val)
        {
            unchecked
            {
                int hash1 = 352654597;
                int hash2 = hash1;

                for (int i = 0; i < val.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ val[i];
                    // An odd-length string has no partner character for its last even index.
                    if (i == val.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ val[i + 1];
                }

                int returnValue = hash1 + (hash2 * unchecked((int)0x5d588b65));
                // 0 is remapped so the result is never 0.
                return returnValue == 0 ? 1 : returnValue;
            }
        }

        /// <summary>
        /// Expects a hex digit. ToUpper lets 'a'..'f' map like 'A'..'F', for example 'c' gives 12
        /// and '7' gives 7.
        /// </summary>
        public static byte HexToByte(char c)
        {
            c = Char.ToUpper(c);
            return (byte)(c < 'A' ?
                          c - '0' :
                          c - 'A' + 10);
        }

        /// <summary>
        /// Strict comparison, so a difference exactly equal to epsilon is not a match.
        /// </summary>
        public static bool WithinEpsilon(float floatA, float floatB, float epsilon = .0001f)
        {
            return Math.Abs(floatA - floatB) < epsilon;
        }

        public static bool WithinEpsilon(Vector2 vA, Vector2 vB)
        {
            return WithinEpsilon(vA.X, vB.X) && WithinEpsilon(vA.Y, vB.Y);
        }

        public static bool WithinEpsilon(Vector3 vA, Vector3 vB)
        {
            return WithinEpsilon(vA.X, vB.X) && WithinEpsilon(vA.Y, vB.Y) && WithinEpsilon(vA.Z, vB.Z);
        }

        /// <summary>
        /// Projects position onto the start-to-end segment and returns its fraction along it. A
        /// projection before start gives -1, one past end gives 1, and a zero-length path also
        /// gives 1. Example: start (0,0), end (10,0), position (4,3) gives a projection of 4, so
        /// the ratio is 0.4.
        /// </summary>
        public static float RatioOnPath(Vector2 start, Vector2 end, Vector2 position)
        {
            Vector2 v = position - start;
            Vector2 w = Vector2.Normalize(end - start);
            float length = (end - start).Length();

            // This check comes after Normalize of a possibly zero vector, but w is not used on
            // this path, so the early return is what keeps the result finite.
            if (length == 0)
                return 1;

            float proj = Vector2.Dot(w, v);

            if (proj < 0)
                return -1;

            if (proj > length)
                return 1;

            // proj is already known to be non-negative here, so this equals proj / length.
            return (w * proj).Length() / length;
        }

        public static float RatioOnPath(Vector3 start, Vector3 end, Vector3 position)
        {
            return RatioOnPath(start.ToVector2(), end.ToVector2(), position.ToVector2());
        }

        /// <summary>
        /// Ensure that start is smaller or equal that end
        /// </summary>
        /// <param name="start">Lower bound</param>
        /// <param name="end">Upper bound</param>
        public static void EnsureAscending(ref int start, ref int end)
        {
            if (start > end)
            {   // swap them
                var temp = start;
                start = end;
                end = temp;
            }
        }
        /// <summary>
        /// Ensure that start is smaller or equal that end
        /// </summary>
        /// <param name="start">Lower bound</param>
        /// <param name="end">Upper bound</param>
        public static void EnsureAscending(ref float start, ref float end)
        {
            if (start > end)
            {   // swap them
                var temp = start;
                start = end;
                end = temp;
            }
        }
        /// <summary>
        /// Ensure that start is smaller or equal that end
        /// </summary>
        /// <param name="start">Lower bound</param>
        /// <param name="end">Upper bound</param>
        public static void EnsureAscending(ref double start, ref double end)
        {
            if (start > end)
            {   // swap them
                var temp = start;
                start = end;
                end = temp;
            }
        }

        public static int GetRandom(int start, int end)
        {
            return GetRandom(_random, start, end);
        }

        /// <summary>
        /// Both bounds are inclusive, and reversed bounds are swapped first.
        /// </summary>
        public static int GetRandom(MersenneTwister random, int start, int end)
        {
            EnsureAscending(ref start, ref end);
            // end exclusive for default Random.Next(min, max)
            return random.Next(start, end + 1);
        }

        /// <summary>
        /// Get a random integer within a range [start, end] inclusive, excluding a
        /// specified integer.
        /// Unlike <see cref="SyrirenMath.GetRandom(System.Random, int, int)"/>, which
        /// calls <see cref="Random.Next(int, int)"/> and selects a
        /// single random integer, this method gives some "weight" to the
        /// integer we want to exclude. 
        /// 
        /// For example, if we say exclude 2 on the [0, 10] range:
        /// The first method (Next(0, 10)) has a 10% chance of returning the number 2.
        /// This method[GetRandomExclude(0, 10, 2)] has only
        /// a 9.09% (which is 1 / 11) chance of returning the number 2.
        /// </summary>
        /// <param name="start">Lower bound for the random number</param>
        /// <param name="end">Upper bound for the random number</param>
        /// <param name="exclude">Exclude this number from the range</param>
        public static int GetRandomExclude(int start, int end, int exclude)
        {
            return GetRandomExclude(_random, start, end, exclude);
        }

        /// <summary>
        /// Get a random integer within a range [start, end] inclusive, excluding a
        /// specified integer.
        /// Unlike <see cref="SyrirenMath.GetRandom(MersenneTwister, int, int)"/>, which
        /// calls <see cref="Random.Next(int, int)"/> and selects a
        /// single random integer, this method gives some "weight" to the
        /// integer we want to exclude. 
        /// 
        /// For example, if we say exclude 2 on the [0, 10] range:
        /// The first method (Next(0, 10)) has a 10% chance of returning the number 2.
        /// This method[GetRandomExclude(0, 10, 2)] has only
        /// a 9.09% (which is 1 / 11) chance of returning the number 2.
        /// </summary>
        /// <param name="start">Lower bound for the random number</param>
        /// <param name="end">Upper bound for the random number</param>
        /// <param name="exclude">Exclude this number from the range</param>
        public static int GetRandomExclude(MersenneTwister random, int start, int end, int exclude)
        {
            EnsureAscending(ref start, ref end);

            // exclude lies outside [start, end], so no remapping around it is needed.
            if(exclude < start || exclude > end)
            {
                return random.Next(start, end);
            }
            else if (exclude == start && exclude == end)
            {
                return exclude;
            }

            int numberOfPotentialIntsToLeft = (exclude - start);
            int numberOfPotentialIntsToRight = (end - exclude);
            // Draws one of left + right slots, then maps the upper slots past exclude. Example:
            // [0,10] excluding 2 gives left 2 and right 8. Next(0,10) yields 0..9: 0 and 1 are
            // returned as-is, and 2..9 become 3..10, so 2 itself is never produced.
            int randomNumber = random.Next(0, numberOfPotentialIntsToLeft + numberOfPotentialIntsToRight);

            if (randomNumber < numberOfPotentialIntsToLeft)
            {   // One of the lower values
                return start + randomNumber;
            }
            else
            {   // One of the upper values (shift it up by 1)
                return start + 1 + randomNumber;
            }

        }

        public static float GetRandom(float start, float end)
        {
            return GetRandom(_random, start, end);
        }

        public static float GetRandom(MersenneTwister random, float start, float end)
        {
            EnsureAscending(ref start, ref end);
            // NextDouble is in [0,1), so the result lies in [start, end) when start < end.
            return (float)GetRandom(random) * (end - start) + start;
        }

        public static double GetRandom(double start, double end)
        {
            EnsureAscending(ref start, ref end);
            // Always uses the shared generator.
            return GetRandom() * (end - start) + start;
        }

        public static Vector2 GetRandom(Vector2 start, Vector2 end)
        {
            float x = SyrirenMath.GetRandom(start.X, end.X);
            float y = SyrirenMath.GetRandom(start.Y, end.Y);
            return new Vector2(x, y);
        }

        public static Vector3 GetRandom(Vector3 start, Vector3 end)
        {
            float x = SyrirenMath.GetRandom(start.X, end.X);
            float y = SyrirenMath.GetRandom(start.Y, end.Y);
            float z = SyrirenMath.GetRandom(start.Z, end.Z);
            return new Vector3(x, y, z);
        }

        public static AnglePair GetRandom(AnglePair start, AnglePair end)
        {
            float direction = SyrirenMath.GetRandom(start.Direction, end.Direction);
            float tilt = SyrirenMath.GetRandom(start.Tilt, end.Tilt);
            return new AnglePair(direction, tilt);
        }

        public static int GetRandomInt()
        {
            return _random.Next();
        }

        public static int GetRandomInt(MersenneTwister random)
        {
            return random.Next();
        }

        public static double GetRandom()
        {
            return _random.NextDouble();
        }

        public static double GetRandom(MersenneTwister random)
        {
            return random.NextDouble();
        }

        public static Vector3 GetRandom(this Vector3 dir, float spread)
        {
            Vector3 d = dir;
            // Rotates the normalized direction about Z by a uniform angle in [-spread/2,
            // spread/2).
            var mat = Matrix.CreateRotationZ((float)(GetRandom() - 0.5) * spread);
            d.Normalize();
            d = Vector3.Transform(d, mat);
            return d;
        }

        public static int GetRandom(this Random rand, int start, int end)
        {
            SyrirenMath.EnsureAscending(ref start, ref end);
            // end exclusive for default Random.Next(min, max)
            return rand.Next(start, end + 1);
        }

        public static double GetRandom(this Random rand)
        {
            return rand.NextDouble();
        }

        /// <summary>
        /// Golden ratio is used to distribute evenly in a sequence.
        /// </summary>
        public static double GetNextGoldenRandom()
        {
            // The index starts at the array length, so the first call fills the buffer. It is
            // refilled every 100 draws from a fresh random start, and each entry adds the golden
            // ratio modulo 1, keeping values in [0,1) and spread apart.
            if (_goldenRandomSequenceIndex >= _goldenRandomSequence.Length)
            {
                double startValue = GetRandom();
                for (int i = 0; i < _goldenRandomSequence.Length; ++i)
                {
                    _goldenRandomSequence[i] = startValue;
                    startValue = (startValue + 1.61803398875) % 1;
                }
                _goldenRandomSequenceIndex = 0;
            }


            return _goldenRandomSequence[_goldenRandomSequenceIndex++];
        }

        public static Vector2 Abs(this Vector2 v)
        {
            return new Vector2(Math.Abs(v.X), Math.Abs(v.Y));
        }

        public static Vector2 Sign(this Vector2 v)
        {
            return new Vector2(Math.Sign(v.X), Math.Sign(v.Y));
        }

        /// <summary>
        /// Segment-versus-segment test. t is the position along a1-&gt;a2 and u is the position
        /// along b1-&gt;b2, both inclusive in [0,1], so touching endpoints count as a hit. Example:
        /// a (0,0)-(2,0) and b (1,-1)-(1,1) give cross 4, t 0.5 and u 0.5, so the intersection is
        /// (1,0).
        /// </summary>
        public static bool Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
        {
            intersection = Vector2.Zero;

            Vector2 b = a2 - a1;
            Vector2 d = b2 - b1;
            // 2D cross product of the two directions. Zero means parallel or collinear, and both
            // are reported as no hit.
            float bDotDPerp = b.X * d.Y - b.Y * d.X;

            // if b dot d == 0, it means the lines are parallel so have infinite intersection points
            if (bDotDPerp == 0)
                return false;

            Vector2 c = b1 - a1;
            float t = (c.X * d.Y - c.Y * d.X) / bDotDPerp;
            if (t < 0 || t > 1)
                return false;

            float u = (c.X * b.Y - c.Y * b.X) / bDotDPerp;
            if (u < 0 || u > 1)
                return false;

            intersection = a1 + t * b;

            return true;
        }

        public static Vector3 Abs(this Vector3 v)
        {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        public static Vector3 Sign(this Vector3 v)
        {
            return new Vector3(Math.Sign(v.X), Math.Sign(v.Y), Math.Sign(v.Z));
        }

        public static float Lerp(double from, double to, double step)
        {
            return (float)((to - from) * step + from);
        }

        public static Vector2 Lerp(this Vector2 from, Vector2 to, double step)
        {
            return new Vector2(Lerp(from.X, to.X, step), Lerp(from.Y, to.Y, step));
        }

        public static Vector3 Lerp(this Vector3 from, Vector3 to, double step)
        {
            return new Vector3(Lerp(from.X, to.X, step), Lerp(from.Y, to.Y, step), Lerp(from.Z, to.Z, step));
        }

        public static Color Lerp(this Color from, Color to, float step)
        {
            // Byte channels are interpolated and divided by 255 for the float Color constructor.
            return new Color(
                Lerp(from.R, to.R, step) / 255.0f,
                Lerp(from.G, to.G, step) / 255.0f,
                Lerp(from.B, to.B, step) / 255.0f,
                Lerp(from.A, to.A, step) / 255.0f
            );
        }

        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step)
        {
            return EaseTo(from, to, step, EasingType.Quadratic);
        }

        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step, EasingType easing)
        {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseInOut(from.X, to.X, step, easing, easing);
            result.Y = Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            result.Z = Easing.EaseInOut(from.Z, to.Z, step, easing, easing);
            return result;
        }

        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step)
        {
            return EaseTo(from, to, step, EasingType.Quadratic);
        }

        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step, EasingType easing)
        {
            Vector2 result = Vector2.Zero;
            result.X = Easing.EaseInOut(from.X, to.X, step, easing, easing);
            result.Y = Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            return result;
        }

        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step)
        {
            return EaseInTo(from, to, step, EasingType.Quadratic);
        }

        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step, EasingType easing)
        {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseIn(from.X, to.X, step, easing);
            result.Y = Easing.EaseIn(from.Y, to.Y, step, easing);
            result.Z = Easing.EaseIn(from.Z, to.Z, step, easing);
            return result;
        }

        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step)
        {
            return EaseOutTo(from, to, step, EasingType.Quadratic);
        }

        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step, EasingType easing)
        {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseOut(from.X, to.X, step, easing);
            result.Y = Easing.EaseOut(from.Y, to.Y, step, easing);
            result.Z = Easing.EaseOut(from.Z, to.Z, step, easing);
            return result;
        }

        /// <summary>
        /// Convert degree to radian
        /// </summary>
        /// <param name="degree">Value in degree</param>
        public static float DegreeToRadian(float degree)
        {
            // π / 180 in single precision.
            return 0.017453292f * degree;
        }

        /// <summary>
        /// Convert degrees to radian
        /// </summary>
        /// <param name="anglePair">Values in degree</param>
        public static AnglePair DegreeToRadian(AnglePair anglePair)
        {
            return new AnglePair(DegreeToRadian(anglePair.Direction), DegreeToRadian(anglePair.Tilt));
        }

        /// <summary>
        /// Convert radian to degree
        /// </summary>
        /// <param name="radian">Value in radian</param>
        public static float RadianToDegree(float radian)
        {
            return radian / 0.017453292f;
        }

        /// <summary>
        /// Convert radians to degree
        /// </summary>
        /// <param name="anglesInDegrees">Values in radian</param>
        public static AnglePair RadianToDegree(AnglePair anglesInDegrees)
        {
            return new AnglePair(RadianToDegree(anglesInDegrees.Direction), RadianToDegree(anglesInDegrees.Tilt));
        }

        /// <summary>
        /// given angle, in radians, snap to nearest 1/16 tau value
        /// </summary>
        public static float SnapAngleToSixteenthTau(float radian)
        {
            // % keeps the sign of radian. Example for the quarter version: 0.5 snaps to 0 and 1.0
            // snaps to π/2.
            float overTau = radian % SyrirenMath.SixteenthTau;
            if (overTau < SyrirenMath.ThirtysecondthTau)
            {
                return radian - overTau;
            }
            else
            {
                return radian + SyrirenMath.SixteenthTau - overTau;
            }
        }

        public static float SnapAngleToEighthTau(float radian)
        {
            float overTau = radian % SyrirenMath.EighthTau;
            if (overTau < SyrirenMath.SixteenthTau)
            {
                return radian - overTau;
            }
            else
            {
                return radian + SyrirenMath.EighthTau - overTau;
            }
        }

        public static float SnapAngleToQuarterTau(float radian)
        {
            float overTau = radian % SyrirenMath.QuarterTau;
            if (overTau < SyrirenMath.EighthTau)
            {
                return radian - overTau;
            }
            else
            {
                return radian + SyrirenMath.QuarterTau - overTau;
            }
        }

        /// <summary>
        /// Converts angle in radian to Vector2
        /// </summary>
        public static Vector2 Vector2FromAngle(float radian)
        {
            // Cos and Sin of axis angles return tiny non-zero residues, for example cos(π/2).
            // Anything under 1e-7 is zeroed so axis directions come out exact.
            Vector2 result = new Vector2((float)Math.Cos(radian), (float)Math.Sin(radian));
            if (Math.Abs(result.X) < 0.0000001)
                result.X = 0.0f;
            if (Math.Abs(result.Y) < 0.0000001)
                result.Y = 0.0f;
            return result;
        }

        /// <summary>
        /// Converts angle in radian to Vector3
        /// </summary>
        public static Vector3 Vector3FromAngle(float radian)
        {
            return Vector2FromAngle(radian).ToVector3();
        }

        /// <summary>
        /// Converts angle pair in radian angles to Vector3
        /// Elevation angle is the vertical angle from the ground (x, y) plane
        /// measured perpendicularly to the ground plane
        /// </summary>
        /// <param name="anglePair">AnglePair</param>
        public static Vector3 Vector3FromAnglePair(AnglePair anglePair)
        {
            // tilt 0 is horizontal and positive tilt points toward +Z. This is the inverse of
            // ElevationAngle below.
            Vector2 xyPlaneDirection = SyrirenMath.Vector2FromAngle(anglePair.Direction);

            // The π/2 shift makes sin give the horizontal length and -cos give Z. Example: tilt 0
            // gives sin 1 and z 0, while tilt π/2 gives sin 0 and z 1.
            double tilt = anglePair.Tilt + Math.PI / 2;
            if (Math.Abs(tilt) < 0.0000001)
                tilt = 0.0f;

            float zPlaneProjection = (float)Math.Sin(tilt);
            float zValue = (float)-Math.Cos(tilt);

            return new Vector3(xyPlaneDirection.X * zPlaneProjection, xyPlaneDirection.Y * zPlaneProjection, zValue);
        }

        /// <summary>
        /// Overlap on X uses strict bounds, so touching edges do not count. Vertical extents are
        /// measured as position minus hitbox.Y, growing upward, and the depth ranges must also
        /// intersect.
        /// </summary>
        public static bool IntersectHitboxes(Rectangle hitboxA, float positionYA, Range depthYA, Rectangle hitboxB, float positionYB, Range depthYB)
        {
            // X is left, Y is up
            if (hitboxA.X < hitboxB.X + hitboxB.Width && hitboxB.X < hitboxA.X + hitboxA.Width)
            {
                float yApositionA = positionYA - hitboxA.Y;
                float yApositionB = positionYB - hitboxB.Y;

                if (yApositionA > yApositionB - hitboxB.Height && yApositionB > yApositionA - hitboxA.Height)
                {
                    if (depthYA.Intersects(depthYB))
                        return true;
                }
            }

            return false;
        }

        public static bool IntersectBoxes(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax)
        {
            return aMin.X <= bMax.X && aMax.X >= bMin.X &&
                   aMin.Y <= bMax.Y && aMax.Y >= bMin.Y &&
                   aMin.Z <= bMax.Z && aMax.Z >= bMin.Z;
        }

        /// <summary>
        /// Hitbox X maps to world X, hitboxDepth to world Y, and the rectangle's vertical axis to
        /// -Z, which is why Top and Bottom are negated. A sphere merely touching the box is not a
        /// hit because the comparison is strict. A non-null nearestPoint is given the box's point
        /// nearest the sphere's centre.
        /// </summary>
        public static bool IntersectSphereHitbox(Vector3 sphereOrigin, float sphereRadius, Vector3 hitboxOrigin, Rectangle hitbox, Range hitboxDepth, ref Vector3? nearestPoint)
        {
            // Find the closest point to the circle within the rectangle
            float closestX = Math.Max(hitboxOrigin.X + hitbox.Left, Math.Min(sphereOrigin.X, hitboxOrigin.X + hitbox.Right));
            float closestY = Math.Max(hitboxOrigin.Y + hitboxDepth.Min, Math.Min(sphereOrigin.Y, hitboxOrigin.Y + hitboxDepth.Max));
            float closestZ = Math.Max(hitboxOrigin.Z + (-hitbox.Bottom), Math.Min(sphereOrigin.Z, hitboxOrigin.Z + (-hitbox.Top)));

            if (nearestPoint != null)
                nearestPoint = new Vector3(closestX, closestY, closestZ);

            // Calculate the distance between the circle's center and this closest point
            float distanceX = closestX - sphereOrigin.X;
            float distanceY = closestY - sphereOrigin.Y;
            float distanceZ = closestZ - sphereOrigin.Z;

            // If the distance is less than the circle's radius, an intersection occurs
            return (distanceX * distanceX) + (distanceY * distanceY) + (distanceZ * distanceZ) < (sphereRadius * sphereRadius);
        }

        /// <summary>
        /// Rotate a vector by an angle in radians.
        /// </summary>
        /// <param name="vector">Vector2 to rotate.</param>
        /// <param name="angle">Angle in radians.</param>
        public static Vector2 GetRotated(this Vector2 vector, float angle)
        {
            if (angle == 0)
                return vector;

            return Vector2.Transform(vector, Matrix.CreateRotationZ(angle));
        }

        /// <summary>
        /// Returns the angle of the vector in radians.
        /// </summary>
        /// <param name="vector">Vector2 to calculate the angle of.</param>
        /// <returns>Radians.</returns>
        public static float Angle(this Vector2 vector)
        {
            // Atan2 yields (-π, π], and negatives are shifted so the result lies in [0, τ).
            float angle = (float)Math.Atan2(vector.Y, vector.X);

            if (Math.Abs(angle - Tau) < float.Epsilon)
                angle = 0;

            if (angle < 0)
                angle = Tau + angle;

            return angle;
        }

        public static float Angle(this Vector3 vector)
        {
            return vector.ToVector2().Angle();
        }

        public static float AngleTo(this Vector2 self, Vector2 other)
        {
            var diff = other - self;
            return diff == Vector2.Zero ? 0 : Angle(diff);
        }

        public static float AngleFrom(this Vector2 self, Vector2 other)
        {
            var diff = self - other;
            return diff == Vector2.Zero ? 0 : Angle(diff);
        }

        /// <summary>
        /// Signed turn from a to b wrapped into [-π, π]. A zero vector on either side gives 0.
        /// </summary>
        public static float AngleBetween(Vector2 a, Vector2 b)
        {
            if (a == Vector2.Zero || b == Vector2.Zero)
                return 0;
            a.Normalize();
            b.Normalize();
            var angle = Angle(b) - Angle(a);
            if (angle > HalfTau)
                angle -= Tau;
            else if (angle < -HalfTau)
                angle += Tau;
            return angle;
        }

        /// <summary>
        /// Returns the elevation angle of the vector relative to the (x, y) plane (horizontal plane)
        /// in radians.
        /// </summary>
        /// <param name="v">Vector3 to calculate the elevation angle of.</param>
        /// <returns>Angle in radians.</returns>
        public static float ElevationAngle(this Vector3 v)
        {
            if (v == Vector3.Zero)
                return 0;

            // The clamp keeps rounding error just past ±1 from producing NaN in Acos. Z equal to
            // the full length gives Acos(-1) - π/2 = π/2.
            float result = (float)Math.Acos(SyrirenMath.Clamp(-v.Z / v.Length(), -1f, 1f)) - SyrirenMath.QuarterTau;

            if (Math.Abs(result) < 0.0000001)
                result = 0.0f;

            return result;
        }

        public static AnglePair GetAnglePair(this Vector3 value)
        {
            var direction = value.Angle();
            var tilt = value.ElevationAngle();
            return new AnglePair(direction, tilt);
        }

        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        /// <param name="v1">The first vector.</param>
        /// <param name="v2">The second vector.</param>
        public static float Dot(this Vector2 v1, Vector2 v2)
        {
            return Vector2.Dot(v1, v2);
        }

        /// <summary>
        /// Returns a normalized vector or a zero vector if the vector is a zero vector.
        /// NaN is not handled.
        /// </summary>
        public static Vector2 NormalizedOrZero(this Vector2 value)
        {
            return value == Vector2.Zero ? value : Vector2.Normalize(value);
        }

        public static Vector3 NormalizedOrZero(this Vector3 value)
        {
            return value == Vector3.Zero ? value : Vector3.Normalize(value);
        }

        public static Vector4 NormalizedOrZero(this Vector4 value)
        {
            return value == Vector4.Zero ? value : Vector4.Normalize(value);
        }

        /// <summary>
        /// Clamps the specified value within a range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <returns>The clamped value.</returns>
        public static int Clamp(this int value, int min, int max)
        {
            if (max < min)
            {
                var temp = min;
                min = max;
                max = temp;
            }

            if (value < min)
                return min;

            if (value > max)
                return max;

            return value;
        }

        /// <summary>
        /// Clamps the specified value within a range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <returns>The clamped value.</returns>
        public static float Clamp(this float value, float min, float max)
        {
            if (max < min)
            {
                var temp = min;
                min = max;
                max = temp;
            }

            if (value < min)
                return min;

            if (value > max)
                return max;

            return value;
        }

        /// <summary>
        /// Clamps the specified value within a range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="range">The range to clamp to.</param>
        /// <returns>The clamped value.</returns>
        public static float Clamp(this float value, Range range)
        {
            if (value < range.Min)
                return range.Min;

            if (value > range.Max)
                return range.Max;

            return value;
        }

        /// <summary>
        /// Clamps the specified value within a range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <returns>The clamped value.</returns>
        public static double Clamp(this double value, double min, double max)
        {
            if (max < min)
            {
                var temp = min;
                min = max;
                max = temp;
            }

            if (value < min)
                return min;

            if (value > max)
                return max;

            return value;
        }

        public static Vector2 Clamp(this Vector2 value, Rectangle rect)
        {
            if (value.X < rect.Left)
                value.X = rect.Left;
            else if (value.X > rect.Right)
                value.X = rect.Right;

            if (value.Y < rect.Top)
                value.Y = rect.Top;
            else if (value.Y > rect.Bottom)
                value.Y = rect.Bottom;

            return value;
        }

        public static Vector3 Clamp(this Vector3 value, Rectangle rect)
        {
            return value.ToVector2().Clamp(rect).ToVector3();
        }

        public static Vector2 Clamp(this Vector2 value, Vector2 min, Vector2 max)
        {
            return new Vector2(Clamp(value.X, min.X, max.X), Clamp(value.Y, min.Y, max.Y));
        }

        public static Vector3 Clamp(this Vector3 value, Vector3 min, Vector3 max)
        {
            return new Vector3(Clamp(value.X, min.X, max.X), Clamp(value.Y, min.Y, max.Y), Clamp(value.Z, min.Z, max.Z));
        }

        /// <summary>
        /// Raises each component's magnitude to at least |min| while keeping its own sign. A zero
        /// component takes min's sign. Example: 0.5 with min -2 gives 2, and 0 with min -2 gives
        /// -2.
        /// </summary>
        public static Vector2 ClampToAbsoluteMin(this Vector2 value, Vector2 min)
        {
            if (Math.Abs(value.X) < Math.Abs(min.X))
                value.X = Math.Abs(min.X) * Math.Sign((value.X != 0) ? value.X : min.X);

            if (Math.Abs(value.Y) < Math.Abs(min.Y))
                value.Y = Math.Abs(min.Y) * Math.Sign((value.Y != 0) ? value.Y : min.Y);

            return value;
        }

        public static Vector3 ClampToAbsoluteMin(this Vector3 value, Vector3 min)
        {
            if (Math.Abs(value.X) < Math.Abs(min.X))
                value.X = Math.Abs(min.X) * Math.Sign((value.X != 0) ? value.X : min.X);

            if (Math.Abs(value.Y) < Math.Abs(min.Y))
                value.Y = Math.Abs(min.Y) * Math.Sign((value.Y != 0) ? value.Y : min.Y);

            if (Math.Abs(value.Z) < Math.Abs(min.Z))
                value.Z = Math.Abs(min.Z) * Math.Sign((value.Z != 0) ? value.Z : min.Z);

            return value;
        }

        public static Vector2 ClampToAbsoluteMax(this Vector2 value, Vector2 max)
        {
            if (Math.Abs(value.X) > Math.Abs(max.X))
                value.X = Math.Abs(max.X) * Math.Sign((value.X != 0) ? value.X : max.X);

            if (Math.Abs(value.Y) > Math.Abs(max.Y))
                value.Y = Math.Abs(max.Y) * Math.Sign((value.Y != 0) ? value.Y : max.Y);

            return value;
        }

        public static Vector3 ClampToAbsoluteMax(this Vector3 value, Vector3 max)
        {
            if (Math.Abs(value.X) > Math.Abs(max.X))
                value.X = Math.Abs(max.X) * Math.Sign((value.X != 0) ? value.X : max.X);

            if (Math.Abs(value.Y) > Math.Abs(max.Y))
                value.Y = Math.Abs(max.Y) * Math.Sign((value.Y != 0) ? value.Y : max.Y);

            if (Math.Abs(value.Z) > Math.Abs(max.Z))
                value.Z = Math.Abs(max.Z) * Math.Sign((value.Z != 0) ? value.Z : max.Z);

            return value;
        }

        public static Vector2 ClampToAbsolute(this Vector2 value, Vector2 min, Vector2 max)
        {
            // Min is applied first and max last, so max wins when |min| > |max|.
            return ClampToAbsoluteMax(ClampToAbsoluteMin(value, min), max);
        }

        public static Vector3 ClampToAbsolute(this Vector3 value, Vector3 min, Vector3 max)
        {
            return ClampToAbsoluteMax(ClampToAbsoluteMin(value, min), max);
        }

        /// <summary>
        /// Integer % implementation that never returns a negative result for a positive denominator.
        /// </summary>
        public static int PositiveModulo(this int numerator, int denominator)
        {
            // Example: -1 % 5 is -1, which becomes 4. A zero denominator throws.
            int ret = numerator % denominator;
            if (ret < 0)
                return ret + denominator;
            return ret;
        }

        /// <summary>
        /// Float % implementation corresponding to integer %.
        /// </summary>
        public static float PositiveModulo(this float numerator, float denominator)
        {
            // Floor-based, so the result takes the sign of denominator. Example: -1.5 mod 1 gives
            // 0.5.
            return numerator - (float)Math.Floor(numerator / denominator) * denominator;
        }

        /// <summary>
        /// Double % implementation corresponding to integer %.
        /// </summary>
        public static double PositiveModulo(this double numerator, double denominator)
        {
            return numerator - Math.Floor(numerator / denominator) * denominator;
        }

        /// <summary>
        /// Returns value, snapped to the nearest 1 / stepCount
        /// </summary>
        /// <param name="value">Need to be between 0 and 1</param>
        public static float SnapToFraction(float value, int stepCount)
        {
            // A stepCount below 1 is raised to 1. Example: 0.37 with 4 steps gives Round(1.48) =
            // 1, which is 0.25.
            stepCount = Math.Max(stepCount, 1);

            return (float)Math.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }

        /// <summary>
        /// Returns value, snapped to the nearest 1 / stepCount
        /// </summary>
        public static double SnapToFraction(double value, int stepCount)
        {
            return Math.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }

        /// <summary>
        /// Returns a Point with truncated X and Y (casts to int).
        /// </summary>
        public static Point ToPoint(this Vector3 vect)
        {
            return vect.ToVector2().ToPoint();
        }

        /// <summary>
        /// Returns a Point with truncated X and Y (casts to int).
        /// </summary>
        public static Point ToPoint(this Vector2 vect)
        {
            return new Point((int)vect.X, (int)vect.Y);
        }

        public static Vector2 ToVector2(this Point pts)
        {
            return new Vector2((float)pts.X, (float)pts.Y);
        }

        public static Vector2 ToVector2(this Vector3 vect)
        {
            return new Vector2(vect.X, vect.Y);
        }

        public static Rectangle ToOriginRectangle(this Vector2 vect)
        {
            return new Rectangle(0, 0, (int)vect.X, (int)vect.Y);
        }

        /// <summary>
        /// Converts 2D vector to a 3D vector with Z = 0
        /// </summary>
        public static Vector3 ToVector3(this Vector2 vect)
        {
            return new Vector3(vect.X, vect.Y, 0);
        }

        /// <summary>
        /// Converts 3D vector to a 2D vector with X and Y - Z (y with elevation)
        /// </summary>
        public static Vector2 To2D(this Vector3 vect)
        {
            // Elevation is subtracted from Y, so a higher Z draws further up the screen.
            return new Vector2(vect.X, vect.Y - vect.Z);
        }

        /// <summary>
        /// Converts 2D vector to a 3D vector with Y = 0 and Z = -Y
        /// </summary>
        public static Vector3 To3D(this Vector2 vect)
        {
            return new Vector3(vect.X, 0, -vect.Y);
        }

        public static string ToString(this Vector3 vect, int precision)
        {
            var precisionFormat = "F" + precision;
            StringBuilder sb = new StringBuilder(32);
            sb.Append("{X:");
            sb.Append(vect.X.ToString(precisionFormat));
            sb.Append(" Y:");
            sb.Append(vect.Y.ToString(precisionFormat));
            sb.Append(" Z:");
            sb.Append(vect.Z.ToString(precisionFormat));
            sb.Append("}");

            return sb.ToString();
        }

        public static Vector2 InvertX(this Vector2 vect)
        {
            vect.X = -vect.X;
            return vect;
        }

        public static Vector3 InvertX(this Vector3 vect)
        {
            vect.X = -vect.X;
            return vect;
        }

        public static Vector2 Offset(this Vector2 vect, Vector2 offset)
        {
            return new Vector2(vect.X + offset.X, vect.Y + offset.Y);
        }

        public static Vector2 Offset(this Vector2 vect, float X, float Y)
        {
            return new Vector2(vect.X + X, vect.Y + Y);
        }

        public static Vector2 InvertFacing(this Vector2 vect, bool isFacingRight)
        {
            if (isFacingRight == false)
                return vect.InvertX();

            return vect;
        }

        public static Vector3 InvertFacing(this Vector3 vect, bool isFacingRight)
        {
            if (isFacingRight == false)
                return vect.InvertX();

            return vect;
        }

        /// <summary>
        /// Should an entity flip to face a target?
        /// Returns true if targetPosition faces left
        /// </summary>
        public static bool IsFacingTarget(Vector3 selfPosition, bool selfHorizontalFlipped, Vector3 targetPosition)
        {
            // True when the current flip state matches the target being on the left.
            return selfHorizontalFlipped == (targetPosition.X < selfPosition.X);
        }

        public static bool GetFlipToTarget(this Vector2 selfPosition, Vector2 targetPosition)
        {
            return targetPosition.X < selfPosition.X;
        }

        public static bool GetFlipToTarget(this Vector3 selfPosition, Vector3 targetPosition)
        {
            return targetPosition.X < selfPosition.X;
        }

        /// <summary>
        /// Should an entity flip to face a target? This one takes into account vast distance and near same X positions.
        /// Returns true if targetPosition faces left
        /// </summary>
        public static bool GetUpdatedFlipToTarget(this Vector2 selfPosition, Vector2 targetPosition, bool currentFlip)
        {
            var xDistance = targetPosition.X - selfPosition.X;
            // Within 2 units on X the current flip is kept, so a target nearly straight above or
            // below does not toggle facing.
            if (System.Math.Abs(xDistance) <= 2)
                return currentFlip;
            return xDistance < 0;
        }

        /// <summary>
        /// Should an entity flip to face a target? This one takes into account vast distance and near same X positions.
        /// Returns true if targetPosition faces left
        /// </summary>
        public static bool GetUpdatedFlipToTarget(this Vector3 selfPosition, Vector3 targetPosition, bool currentFlip)
        {
            var xDistance = targetPosition.X - selfPosition.X;
            if (System.Math.Abs(xDistance) <= 2)
                return currentFlip;
            return xDistance < 0;
        }

        /// <summary>
        /// Returns a new Vector2 with floored X and Y
        /// https://msdn.microsoft.com/en-us/library/system.math.floor.aspx
        /// </summary>
        public static Vector2 GetFloor(this Vector2 vect)
        {
            return new Vector2((float)System.Math.Floor(vect.X), (float)System.Math.Floor(vect.Y));
        }

        /// <summary>
        /// Returns a new Vector3 with floored X, Y and Z
        /// https://msdn.microsoft.com/en-us/library/system.math.floor.aspx
        /// </summary>
        public static Vector3 GetFloor(this Vector3 vect)
        {
            return new Vector3((float)System.Math.Floor(vect.X), (float)System.Math.Floor(vect.Y), (float)System.Math.Floor(vect.Z));
        }

        /// <summary>
        /// Returns a new Vector2 with ceiled X and Y
        /// https://msdn.microsoft.com/en-us/library/system.math.ceiling.aspx
        /// </summary>
        public static Vector2 GetCeiling(this Vector2 vect)
        {
            return new Vector2((float)System.Math.Ceiling(vect.X), (float)System.Math.Ceiling(vect.Y));
        }

        /// <summary>
        /// Returns a new Vector3 with ceiled X, Y and Z
        /// https://msdn.microsoft.com/en-us/library/system.math.ceiling.aspx
        /// </summary>
        public static Vector3 GetCeiling(this Vector3 vect)
        {
            return new Vector3((float)System.Math.Ceiling(vect.X), (float)System.Math.Ceiling(vect.Y), (float)System.Math.Ceiling(vect.Z));
        }

        /// <summary>
        /// Returns a new Vector2 with rounded X and Y
        /// https://msdn.microsoft.com/en-us/library/system.math.round.aspx
        /// </summary>
        public static Vector2 GetRound(this Vector2 vect)
        {
            return new Vector2((float)System.Math.Round(vect.X), (float)System.Math.Round(vect.Y));
        }

        /// <summary>
        /// Returns a new Vector3 with rounded X, Y and Z
        /// https://msdn.microsoft.com/en-us/library/system.math.round.aspx
        /// </summary>
        public static Vector3 GetRound(this Vector3 vect)
        {
            return new Vector3((float)System.Math.Round(vect.X), (float)System.Math.Round(vect.Y), (float)System.Math.Round(vect.Z));
        }

        /// <summary>
        /// Returns a new Vector2 with integral X and Y
        /// https://msdn.microsoft.com/en-us/library/system.math.truncate.aspx
        /// </summary>
        public static Vector2 Truncate(this Vector2 vect)
        {
            return new Vector2((float)System.Math.Truncate(vect.X), (float)System.Math.Truncate(vect.Y));
        }

        /// <summary>
        /// Returns a new Vector3 with integral X, Y and Z
        /// https://msdn.microsoft.com/en-us/library/system.math.truncate.aspx
        /// </summary>
        public static Vector3 Truncate(this Vector3 vect)
        {
            return new Vector3((float)System.Math.Truncate(vect.X), (float)System.Math.Truncate(vect.Y), (float)System.Math.Truncate(vect.Z));
        }

        public static Vector2 GetRandom(this Rectangle range)
        {
            var vect = new Vector2();
            vect.X = SyrirenMath.GetRandom(range.Left, range.Right);
            vect.Y = SyrirenMath.GetRandom(range.Top, range.Bottom);
            return vect;
        }

        public static Vector2 GetRandom(this Rectangle range, MersenneTwister random)
        {
            var vect = new Vector2();
            vect.X = SyrirenMath.GetRandom(random, range.Left, range.Right);
            vect.Y = SyrirenMath.GetRandom(random, range.Top, range.Bottom);
            return vect;
        }

        public static Vector3 ToVector3(this Point pts)
        {
            return new Vector3(pts.X, pts.Y, 0);
        }

        /// <summary>
        /// Offsets a Vector3 by another Vector3
        /// </summary>
        public static Vector3 Offset(this Vector3 vect, Vector3 offset)
        {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z + offset.Z);
        }

        /// <summary>
        /// Offsets a Vector3 by a Vector2 keeping Z position
        /// </summary>
        public static Vector3 Offset(this Vector3 vect, Vector2 offset)
        {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z);
        }

        /// <summary>
        /// Offset a Vector3 by a X and Y positions keeping Z position
        /// </summary>
        public static Vector3 Offset(this Vector3 vect, float X, float Y)
        {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z);
        }

        /// <summary>
        /// Offset a Vector3 by a X, Y and Z positions
        /// </summary>
        public static Vector3 Offset(this Vector3 vect, float X, float Y, float Z)
        {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z + Z);
        }

        public static Vector2 WithX(this Vector2 v, float value) { return new Vector2(value, v.Y); }
        public static Vector2 WithY(this Vector2 v, float value) { return new Vector2(v.X, value); }
        public static Vector2 WithItem(this Vector2 v, int idx, float value)
        {
            switch (idx)
            {
                case 0: return v.WithX(value);
                case 1: return v.WithY(value);
                default: return v;
            }
        }

        public static void SetItem(ref Vector2 v, int index, float value)
        {
            switch (index)
            {
                case 0: v.X = value; break;
                case 1: v.Y = value; break;
            }
        }

        public static float GetItem(this Vector2 v, int index)
        {
            switch (index)
            {
                case 0: return v.X;
                case 1: return v.Y;
                default: return 0;
            }
        }

        public static Vector3 WithX(this Vector3 v, float value) { return new Vector3(value, v.Y, v.Z); }
        public static Vector3 WithY(this Vector3 v, float value) { return new Vector3(v.X, value, v.Z); }
        public static Vector3 WithZ(this Vector3 v, float value) { return new Vector3(v.X, v.Y, value); }
        public static Vector3 WithItem(this Vector3 v, int index, float value)
        {
            switch (index)
            {
                case 0: return v.WithX(value);
                case 1: return v.WithY(value);
                case 2: return v.WithZ(value);
                default: return v;
            }
        }

        public static void SetItem(ref Vector3 v, int index, float value)
        {
            switch (index)
            {
                default: break;
                case 0: v.X = value; break;
                case 1: v.Y = value; break;
                case 2: v.Z = value; break;
            }
        }

        public static float GetItem(this Vector3 v, int index)
        {
            switch (index)
            {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
                default: return 0;
            }
        }

        public static Vector4 WithX(this Vector4 v, float value) { return new Vector4(value, v.Y, v.Z, v.W); }
        public static Vector4 WithY(this Vector4 v, float value) { return new Vector4(v.X, value, v.Z, v.W); }
        public static Vector4 WithZ(this Vector4 v, float value) { return new Vector4(v.X, v.Y, value, v.W); }
        public static Vector4 WithW(this Vector4 v, float value) { return new Vector4(v.X, v.Y, v.Z, value); }

        public static Rectangle RectFrom(Vector2 pos, Vector2 size)
        {
            return new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
        }

        public static Rectangle WithX(this Rectangle r, int value) { return new Rectangle(value, r.Y, r.Width, r.Height); }
        public static Rectangle WithY(this Rectangle r, int value) { return new Rectangle(r.X, value, r.Width, r.Height); }
        public static Rectangle WithWidth(this Rectangle r, int value) { return new Rectangle(r.X, r.Y, value, r.Height); }
        public static Rectangle WithHeight(this Rectangle r, int value) { return new Rectangle(r.X, r.Y, r.Width, value); }

        public static Rectangle WithPosition(this Rectangle r, Vector2 pos) { return new Rectangle((int)pos.X, (int)pos.Y, r.Width, r.Height); }
        public static Rectangle WithSize(this Rectangle r, Vector2 size) { return new Rectangle(r.X, r.Y, (int)size.X, (int)size.Y); }

        public static Rectangle Flip(this Rectangle rect, bool isFacingRight)
        {
            // Mirrors about x = 0. Example: X 2 with Width 5 covers 2..7 and becomes -7, covering
            // -7..-2.
            if (!isFacingRight)
                rect.X = -(rect.Width + rect.X);
            return rect;
        }

        public static Rectangle Scale(this Rectangle rect, float scale)
        {
            // Each field is truncated on its own, so edges can shift by up to one unit.
            rect.X = (int)(rect.X * scale);
            rect.Y = (int)(rect.Y * scale);
            rect.Width = (int)(rect.Width * scale);
            rect.Height = (int)(rect.Height * scale);
            return rect;
        }

        /// <summary>
        /// Returns a copy of the rectangle with the same origin and a new size
        /// </summary>
        public static Rectangle Resize(this Rectangle rect, Point size)
        {
            rect.Width = size.X;
            rect.Height = size.Y;
            return rect;
        }

        /// <summary>
        /// Gets whether or not the provided vector is within the bounds of this rectangle.
        /// </summary>
        /// <param name="pos">The vector to check.</param>
        /// <returns><c>true</c> if the provided vector is within the bounds of the rectangle;<c>false</c> otherwise.</returns>
        public static bool Contains(this Rectangle r, Vector2 pos)
        {
            // The vector is truncated to a Point before the containment test.
            return r.Contains(pos.ToPoint());
        }

        /// <summary>
        /// Gets whether or not the provided vector is within the bounds of this rectangle.
        /// </summary>
        /// <param name="pos">The vector to check.</param>
        /// <returns><c>true</c> if the provided vector is within the bounds of the rectangle;<c>false</c> otherwise.</returns>
        public static bool Contains(this Rectangle r, Vector3 pos)
        {
            return r.Contains(pos.ToPoint());
        }

        public static bool IntersectsCircle(this Rectangle r, Vector2 circlePosition, float circleRadius)
        {
            // Integer halving of Width and Height drops the half unit of odd sizes. Beyond the
            // extended box there is no hit. Within the box's own half-extent on either axis it is
            // a hit. Otherwise the corner distance decides.
            Vector2 distance = ((Vector2)circlePosition - r.Center.ToVector2()).Abs();

            if (distance.X > (r.Width / 2 + circleRadius))
                return false;
            if (distance.Y > (r.Height / 2 + circleRadius))
                return false;

            if (distance.X <= (r.Width / 2))
                return true;
            if (distance.Y <= (r.Height / 2))
                return true;

            return ((float)Math.Pow(distance.X - r.Width / 2, 2) + (float)Math.Pow(distance.Y - r.Height / 2, 2)) <= (float)Math.Pow(circleRadius, 2);
        }

        public static Vector2 Origin2D(this Rectangle r)
        {
            return new Vector2(r.X, r.Y);
        }

        public static Vector3 Origin(this Rectangle r)
        {
            return new Vector3(r.X, r.Y, 0);
        }

        public static Vector2 TopLeft(this Rectangle r)
        {
            return new Vector2(r.Left, r.Top);
        }

        public static Vector2 TopRight(this Rectangle r)
        {
            return new Vector2(r.Right, r.Top);
        }

        public static Vector2 BottomLeft(this Rectangle r)
        {
            return new Vector2(r.Left, r.Bottom);
        }

        public static Vector2 BottomRight(this Rectangle r)
        {
            return new Vector2(r.Right, r.Bottom);
        }

        public static Vector2 Size(this Rectangle r)
        {
            return new Vector2(r.Width, r.Height);
        }

        /// <summary>
        /// Aligns position to a grid without removing Z value
        /// </summary>
        public static Vector3 SnapToGrid(this Vector3 v, int grid)
        {
            // Example: grid 16 with X 23 gives Round(1.4375) = 1, which is 16. Z is left
            // unchanged.
            v.X = (int)Math.Round(v.X / grid) * grid;
            v.Y = (int)Math.Round(v.Y / grid) * grid;
            return v;
        }

        /// <summary>
        /// rect := The rectangle to inflate
        /// This method expands the rectangle by a given amount.The center of the 
        /// resulting rectangle is the same as the center of the original rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to inflate</param>
        /// <param name="horizontalValue">Horizontal inflate</param>
        /// <param name="verticalValue">Vertical inflate</param>
        public static Rectangle InflateExt(this Rectangle rect, int horizontalValue, int verticalValue)
        {
            rect.Inflate(horizontalValue, verticalValue);
            return rect;
        }

        /// <summary>
        /// rect := The rectangle to inflate
        /// This method expands the rectangle by a given amount.The center of the 
        /// resulting rectangle is the same as the center of the original rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to inflate</param>
        /// <param name="amount">Inflate amount</param>
        public static Rectangle InflateExt(this Rectangle rect, Vector2 amount)
        {
            rect.Inflate((int)amount.X, (int)amount.Y);
            return rect;
        }

        /// <summary>
        /// Adjusts the position of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to offset</param>
        /// <param name="horizontalValue">Horizontal offset</param>
        /// <param name="verticalValue">Vertical offset</param>
        public static Rectangle OffsetExt(this Rectangle rect, int horizontalValue, int verticalValue)
        {
            rect.X += horizontalValue;
            rect.Y += verticalValue;
            return rect;
        }

        /// <summary>
        /// Adjusts the position of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to offset</param>
        /// <param name="pos">Offset vector</param>
        public static Rectangle OffsetExt(this Rectangle rect, Vector3 pos)
        {
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;
            return rect;
        }

        /// <summary>
        /// Adjusts the position of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to offset</param>
        /// <param name="pos">Offset vector</param>
        public static Rectangle OffsetExt(this Rectangle rect, Vector2 pos)
        {
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;
            return rect;
        }

        /// <summary>
        /// Adjusts the position of the rectangle
        /// </summary>
        /// <param name="rect">The rectangle to offset</param>
        /// <param name="actor">Actor whose facing and position are applied</param>
        public static Rectangle OffsetExt(this Rectangle rect, Actor2d actor)
        {
            // Same mirroring as Flip, then offset by the actor's position.
            if (!actor.IsFacingRight)
                rect.X = -(rect.Width + rect.X);
            return OffsetExt(rect, actor.Position);
        }

        /// <summary>
        /// (0, 0) is used as a center
        /// </summary>
        /// <param name="rect">Rectangle to center on a position</param>
        /// <param name="pos">Position</param>
        public static Rectangle CenterOn(this Rectangle rect, Vector3 pos)
        {
            // Width / 2f keeps the half unit before the whole result is truncated to int.
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        /// <summary>
        /// (0, 0) is used as a center
        /// </summary>
        /// <param name="rect">Rectangle to center on a position</param>
        /// <param name="pos">Position</param>
        public static Rectangle CenterOn(this Rectangle rect, Vector2 pos)
        {
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        /// <summary>
        /// (0, 0) is used as a center
        /// </summary>
        /// <param name="rect">Rectangle to center on a position</param>
        /// <param name="pos">Position</param>
        public static Rectangle CenterOn(this Rectangle rect, Point pos)
        {
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        /// <summary>
        /// Area of a rectangle
        /// </summary>
        /// <param name="rect">Rectangle to evaluate</param>
        public static int Surface(this Rectangle rect)
        {
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// Returns a copy of the rectangle in it's envelope with provided values
        /// </summary>
        /// <param name="rect">The rectangle to add points to</param>
        /// <param name="x">The X value of the new points</param>
        /// <param name="y">The Y value of the new points</param>
        public static Rectangle Union(this Rectangle rect, float x, float y)
        {
            return Union(rect, new Vector2(x, y));
        }

        /// <summary>
        /// Returns a copy of the rectangle in it's envelope with provided values
        /// </summary>
        /// <param name="rect">The rectangle to add points to</param>
        /// <param name="point">The new point</param>
        public static Rectangle Union(this Rectangle rect, Vector3 point)
        {
            return Union(rect, point.ToVector2());
        }

        /// <summary>
        /// Returns a copy of the rectangle in it's envelope with provided values
        /// </summary>
        /// <param name="rect">The rectangle to add points to</param>
        /// <param name="point">The new point</param>
        public static Rectangle Union(this Rectangle rect, Vector2 point)
        {
            // The point is truncated to int before the bounds are widened.
            Point vectorAsPoint = point.ToPoint();

            if (vectorAsPoint.X > rect.Right)
                rect.Width += vectorAsPoint.X - rect.Right;

            if (vectorAsPoint.X < rect.Left)
            {
                rect.Width += rect.Left - vectorAsPoint.X;
                rect.X = vectorAsPoint.X;
            }

            if (vectorAsPoint.Y > rect.Bottom)
                rect.Height += vectorAsPoint.Y - rect.Bottom;

            if (vectorAsPoint.Y < rect.Top)
            {
                rect.Height += rect.Top - vectorAsPoint.Y;
                rect.Y = vectorAsPoint.Y;
            }

            return rect;
        }

        /// <summary>
        /// Returns a copy of the rectangle that has been rotated 90 degrees around it's 0,0 coordinate.
        /// </summary>
        /// <param name="rect">The rectangle to rotate</param>
        public static Rectangle Rotate90D(this Rectangle rect)
        {
            // Swaps X with Y and Width with Height, which mirrors across the x = y diagonal.
            Rectangle ret = rect;
            ret.X = rect.Y;
            ret.Y = rect.X;
            ret.Width = rect.Height;
            ret.Height = rect.Width;
            return ret;
        }

        /// <summary>
        /// Determines if a vector falls within a value of another vector within a specified epsilon
        /// </summary>
        public static bool AlmostEquals(this Vector2 left, Vector2 right)
        {
            // float.Epsilon is the smallest positive float, so only differences of zero or one
            // denormal step pass.
            return Math.Abs(left.X - right.X) <= float.Epsilon && Math.Abs(left.Y - right.Y) <= float.Epsilon;
        }

        /// <summary>
        /// Determines if a vector falls within a value of another vector within a specified epsilon
        /// </summary>
        public static bool AlmostEquals(this Vector3 left, Vector3 right)
        {
            return Math.Abs(left.X - right.X) <= float.Epsilon && Math.Abs(left.Y - right.Y) <= float.Epsilon && Math.Abs(left.Z - right.Z) <= float.Epsilon;
        }

        /// <summary>
        /// Grows rect so it includes the scaled-then-rotated, rounded corner vec. A negative width
        /// marks the first corner, and it is seeded at that point with zero size. The
        /// non-short-circuit | evaluates both sides, and first forces every branch.
        /// </summary>
        static Rectangle PivotPoint(Vector2 vec, Rectangle rect, Matrix scaleMatrix, Matrix rotationMatrix)
        {
            vec = Vector2.Transform(vec, scaleMatrix);
            vec = Vector2.Transform(vec, rotationMatrix);
            vec.X = (int)Math.Round(vec.X);
            vec.Y = (int)Math.Round(vec.Y);
            bool first = rect.Width < 0;
            if (vec.X < rect.X | first)
            {
                rect.Width = rect.Width + (int)(rect.X - vec.X);
                rect.X = (int)vec.X;
            }
            if (vec.Y < rect.Y | first)
            {
                rect.Height = rect.Height + (int)(rect.Y - vec.Y);
                rect.Y = (int)vec.Y;
            }
            if (vec.X > rect.Right | first)
            {
                rect.Width = rect.Width + (int)(vec.X - rect.Right);
            }
            if (vec.Y > rect.Bottom | first)
            {
                rect.Height = rect.Height + (int)(vec.Y - rect.Bottom);
            }
            return rect;
        }

        public static Vector3 TransformPointTo3D(this Vector2 point, Vector3 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped)
        {
            var point2D = TransformPoint(point, Vector2.Zero, scale, rotation, horizontalFlipped, verticalFlipped);

            // To3D maps screen Y to -Z, so the 2D offset lands in the X/Z plane around position.
            return position + point2D.To3D();
        }

        public static Vector3 TransformPointTo3D(this Vector2 point, IAnimatedGameObject obj, bool global = true)
        {
            return TransformPointTo3D(point, global ? obj.Position + obj.AnimationOffset : Vector3.Zero, obj.Animator.Scale, obj.Animator.Rotation, obj.HorizontalFlipped, obj.VerticalFlipped);
        }

        public static Vector2 TransformPoint(this Vector2 point, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped)
        {
            // Mirroring X also reverses the rotation direction, so rotation is negated to keep the
            // turn visually consistent with the flip.
            if (horizontalFlipped)
            {
                rotation = -rotation;
                point.X = -point.X;
            }

            if (verticalFlipped)
                point.Y = -point.Y;

            var pointResult = point;
            // Scale is applied before rotation, and both are skipped when they would be identity.
            if (scale != 1 || rotation != 0)
                pointResult = Vector2.Transform(Vector2.Transform(pointResult, Matrix.CreateScale(scale)), Matrix.CreateRotationZ(rotation));

            return position + pointResult;
        }

        public static Vector2 TransformPoint(this Vector2 point, IAnimatedGameObject obj, bool global = true)
        {
            return TransformPoint(point, global ? obj.Position2D + obj.AnimationOffset.ToVector2() : Vector2.Zero, obj.Animator.Scale, obj.Animator.Rotation, obj.HorizontalFlipped, obj.VerticalFlipped);
        }

        /// <summary>
        /// Returns the axis-aligned bounds of the scaled and rotated corners, mirrored about the
        /// origin when flipped, then offset by position. A rectangle whose width is not positive is
        /// returned unchanged.
        /// </summary>
        public static Rectangle TransformBox(this Rectangle rect, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped)
        {
            // Apply scale & rotation to rect
            if (rect.Width > 0)
            {
                if (scale != 1 || rotation != 0)
                {
                    Rectangle newRect = new Rectangle(0, 0, -1, -1);
                    var mtxScale = Matrix.CreateScale(scale);
                    var mtxRot = Matrix.CreateRotationZ(rotation);
                    newRect = PivotPoint(new Vector2(rect.Left, rect.Top), newRect, mtxScale, mtxRot);
                    newRect = PivotPoint(new Vector2(rect.Right, rect.Top), newRect, mtxScale, mtxRot);
                    newRect = PivotPoint(new Vector2(rect.Left, rect.Bottom), newRect, mtxScale, mtxRot);
                    newRect = PivotPoint(new Vector2(rect.Right, rect.Bottom), newRect, mtxScale, mtxRot);
                    rect = newRect;
                }

                // Apply flip
                if (horizontalFlipped)
                    rect.X = -rect.Width - rect.X;
                if (verticalFlipped)
                    rect.Y = -rect.Height - rect.Y;

                // Apply position
                rect.X += (int)position.X;
                rect.Y += (int)position.Y;
            }

            return rect;
        }

        /// <summary>
        /// Returns true if it intersect with a ray. There are two types of rays: rays with and with not a defined ending point.
        /// If it's going through this overload function it means that rays do have a defined ending point.
        /// </summary>
        public static bool Raycast(this Rectangle rect, RayCastInfo ray, out Vector2 intersection)
        {
            //Init
            intersection = Vector2.Zero;

            // Normalises Top and Bottom so a rectangle with negative height still yields proper
            // horizontal edges.
            int goodestBottomSide = Math.Max(rect.Bottom, rect.Top);
            int goodestTopSide = Math.Min(rect.Bottom, rect.Top);
            // Floor
            Vector2 topLeft = new Vector2(rect.Left, goodestTopSide);
            Vector2 topRight = new Vector2(rect.Right, goodestTopSide);
            // Ceiling
            Vector2 bottomLeft = new Vector2(rect.Left, goodestBottomSide);
            Vector2 bottomRight = new Vector2(rect.Right, goodestBottomSide);

            bool found = false;
            Vector2 tmp = Vector2.Zero;

            // We start checking if we are witin the limits of the rectangle
            if (ray.TestStartContainedByBody && Contains(rect, ray.Start))
            {
                found = true;
                intersection = ray.Start;
            }

            // Ceiling
            if ((ray.TestMask & DirectionTests.Ceiling) != DirectionTests.None && Intersects(ray.Start, ray.End, bottomLeft, bottomRight, out tmp))
            {
                // Keeps the edge hit closest to ray.Start. Squared lengths avoid a square root and
                // preserve ordering.
                if (found == false || (tmp - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    found = true;
                    intersection = tmp;
                }
            }

            // Floor
            if ((ray.TestMask & DirectionTests.Floor) != DirectionTests.None && Intersects(ray.Start, ray.End, topLeft, topRight, out tmp))
            {
                if (found == false || (tmp - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    found = true;
                    intersection = tmp;
                }
            }

            // Left
            if ((ray.TestMask & DirectionTests.Left) != DirectionTests.None && Intersects(ray.Start, ray.End, topLeft, bottomLeft, out tmp))
            {
                if (found == false || (tmp - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    found = true;
                    intersection = tmp;
                }
            }

            // Right
            if ((ray.TestMask & DirectionTests.Right) != DirectionTests.None && Intersects(ray.Start, ray.End, topRight, bottomRight, out tmp))
            {
                if (found == false || (tmp - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    found = true;
                    intersection = tmp;
                }
            }

            return found;
        }

        /// <summary>
        /// Calculates the signed depth of intersection between two rectangles.
        /// </summary>
        /// <returns>
        /// The amount of overlap between two intersecting rectangles.
        /// </returns>
        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB)
        {
            // Calculate half sizes.
            float halfWidthA = widthA / 2f;
            float halfWidthB = widthB / 2f;

            // Calculate centers.
            float centerA = posA + halfWidthA;
            float centerB = posB + halfWidthB;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA - centerB;
            float minDistanceX = Math.Abs(halfWidthA) + Math.Abs(halfWidthB);

            // If we are not intersecting at all, return 0.
            if (Math.Abs(distanceX) >= minDistanceX)
                return 0;

            // Calculate and return intersection depths.
            return distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
        }

        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB, out float pos)
        {
            pos = 0;

            // Calculate half sizes.
            float halfWidthA = widthA / 2f;
            float halfWidthB = widthB / 2f;

            // Calculate centers.
            float centerA = posA + halfWidthA;
            float centerB = posB + halfWidthB;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA - centerB;
            float minDistanceX = Math.Abs(halfWidthA) + Math.Abs(halfWidthB);

            // If we are not intersecting at all, return 0.
            if (Math.Abs(distanceX) >= minDistanceX)
                return 0;

            // The edge of A lying inside B: its left edge when A is on the right, otherwise its
            // right edge.
            pos = distanceX > 0 ? posA : posA + widthA;

            // Calculate and return intersection depths.
            return distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
        }

        public static Vector2 GetMinimumIntersectionDepth(Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB, out Vector2 intersectPos)
        {
            float posXTemp = 0;
            float posYTemp = 0;
            float intersectionDepthX = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width, out posXTemp);
            float intersectionDepthY = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height, out posYTemp);

            intersectPos = new Vector2(posXTemp, posYTemp);
            // Boxes overlap only if both axes overlap, so a single zero axis cancels the result.
            if (intersectionDepthX == 0 || intersectionDepthY == 0)
                return Vector2.Zero;
            return new Vector2(intersectionDepthX, intersectionDepthY);
        }

        public static Vector2 GetMinimumIntersectionDepth(this Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB)
        {
            float intersectionDepthX = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width);
            float intersectionDepthY = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height);

            if (intersectionDepthX == 0 || intersectionDepthY == 0)
                return Vector2.Zero;
            return new Vector2(intersectionDepthX, intersectionDepthY);
        }

        public static Vector2 GetMinimumIntersectionDepth(Vector3 posA, Rectangle rectA, Vector3 posB, Rectangle rectB)
        {
            return GetMinimumIntersectionDepth(posA.ToVector2(), rectA, posB.ToVector2(), rectB);
        }

        /// <summary>
        /// Partitions the specified list around a pivot (QuickSelect).
        /// </summary>
        private static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null)
            where T : System.IComparable<T>
        {
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            var pivot = list[end];
            int lastLow = start - 1;
            for (int i = start; i < end; i++)
            {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }

            list.Swap(end, ++lastLow);
            return lastLow;
        }

        //Return Nth smallest element of give collection (Quickselect)
        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null)
            where T : System.IComparable<T>
        {
            return NthOrderStatistic(list, n, 0, list.Count - 1, rnd);
        }
        //Return Nth element (0-based) in unsorted list if it were sorted. 
        //Uses Quickselect to recursively divide sequence into partitions around the nth item.
        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd)
            where T : System.IComparable<T>
        {
            while (true)
            {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            // Skipping equal indices avoids a redundant read and write.
            if (i == j) return; //If both indices in the same position no swapping is necessary
            var temp = list[i]; list[i] = list[j]; list[j] = temp;
        }

        public static T Median<T>(this IList<T> list)
            where T : System.IComparable<T>
        {
            // For an even count this gives the lower median, for example a count of 4 picks index
            // 1, the second smallest value. The caller's list is reordered.
            return list.NthOrderStatistic((list.Count - 1) / 2);
        }

        public static double Median<T>(this IEnumerable<T> sequence, Func<T, double> getValue)
        {
            // Values are copied into a new list, so the source sequence is left untouched by the
            // in-place selection.
            var list = sequence.Select(getValue).ToList();
            var mid = (list.Count - 1) / 2;
            return list.NthOrderStatistic(mid);
        }

        /// <summary>
        /// Returns a copy of an Impulse with the specified speed
        /// </summary>
        /// <param name="value">The new speed</param>
        public static Impulse WithSpeed(this Impulse imp, float value) { return new Impulse(value, imp.Deceleration); }
        /// <summary>
        /// Returns a copy of an Impulse with the specified deceleration
        /// </summary>
        /// <param name="value">The new deceleration</param>
        public static Impulse WithDeceleration(this Impulse imp, float value) { return new Impulse(imp.Speed, value); }

        /// <summary>
        /// Counts shifts until mask becomes zero, so the result is one more than the index of the
        /// highest set bit. Example: 0b1010 gives 4.
        /// </summary>
        public static int GetEnabledBitCount(int mask)
        {
            int result = 0;

            while (mask != 0)
            {
                mask = (int)((uint)mask >> 1);
                result++;
            }

            return result;
        }

        /// <summary>
        /// Returns the index of the enabled bit in the specified mask or -1 if the
        /// bit is not present.
        /// </summary>
        /// <param name="enabledBitIndex">
        /// The enabled bit to search for, where 0 is the lowest enabled bit,
        /// 1 is the second-lowest enabled bit, etc.
        /// </param>
        public static int IndexOfEnabledBit(int mask, int enabledBitIndex)
        {
            // A negative mask index will never work
            if (enabledBitIndex < 0) return -1;

            int index = 0;
            while (mask != 0)
            {
                if ((mask & 1) != 0)
                {
                    if (enabledBitIndex <= 0) return index;
                    else enabledBitIndex--;
                }

                mask >>= 1;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the lowest enabled bit (between 1 and 128) in the given
        /// mask given a specified index.
        /// </summary>
        /// <param name="mask">The mask from which to search from</param>
        /// <param name="enabledBitIndex">The index of the enabled bit to find</param>
        /// <returns>
        /// Either a power of 2 indicating the bit found, or 0 if a bit could not be found
        /// at that index
        /// </returns>
        public static int MaskOfEnabledBit(int mask, int enabledBitIndex)
        {
            // Example: mask 0b10110 with enabledBitIndex 1 gives 1 << 2 = 4.
            int index = IndexOfEnabledBit(mask, enabledBitIndex);
            if (index < 0) return 0;
            else return 1 << index;
        }
    }
}
