using NLog;
using CalteRia;
using CalteRia.Physic;
using CalteRia.Types;
using Syriren.System.Helper;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Syriren {
    /// <summary>
    /// XNA related math, extension, operations and constants
    /// </summary>
    public static class SyrirenMath {
        private static Logger            _log = LogManager.GetCurrentClassLogger();
        public const  float              Tau = 2 * MathHelper.Pi;
        public const  float              ThreeQuarterTau = MathHelper.Pi * 1.5f;
        /// <summary>
        /// Tau is 2*Pi, so HalfTau equals Pi and each smaller constant is a further halving.
        /// </summary>
        public const  float              HalfTau = MathHelper.Pi;
        public const  float              QuarterTau = MathHelper.PiOver2;
        public const  float              EighthTau = MathHelper.PiOver4;
        public const  float              SixteenthTau = MathHelper.PiOver4 / 2;
        public const  float              ThirtysecondthTau = MathHelper.PiOver4 / 4;
        private static MersenneTwister   _random = new MersenneTwister();
        private static double[]          _goldenRandomSequence = new double[100];
        /// <summary>
        /// Starting at Length forces GetNextGoldenRandom to fill the buffer on its first call.
        /// </summary>
        private static int               _goldenRandomSequenceIndex = _goldenRandomSequence.Length;

        /// <summary>
        /// Default <see cref="Random"/> pool used in many part of the engine, replaced by <see cref="MersenneTwister"/> for many reason :
        ///     - Random generator thread safe
        ///     - Seed can be extracted to allow deterministic behaviour
        /// This variable can be used as the default randomizer when a custom <see cref="Random"/> pool is not defined by the user.
        /// This is useful when living formations are using a random pool that do not need to be deterministic (most of the case)
        /// </summary>
        public static global::System.Random DefaultRandomizer { get { return _random; } }

        /// <summary>
        /// Initializes deterministic random pool, threadsafe.
        /// </summary>
        /// <param name="seed">The new seed for the deterministic pool</param>
        public static void Randomize(int seed) {
            // The pool is replaced, not reseeded. A reference taken earlier from DefaultRandomizer
            // keeps drawing from the old generator.
            _random = new MersenneTwister(seed);
            _log.Info("New random seed set to {0}", seed);
        }

        /// <summary>
        /// Extract the decimal part of the given number
        /// </summary>
        /// <param name="value">full value to extract the from</param>
        /// <returns>Decimal part of the value</returns>
        public static float GetDecimals(float value) {
            // The sign is kept: -2.75 gives -0.75.
            return value - (float)Math.Truncate(value);
        }

        /// <summary>
        /// Get a unique deterministic hashcode for the string.
        /// This can be used as a deterministic method if a unique is always access in the same order and always starts from the same predefined seed.
        /// </summary>
        /// <param name="val">String to hash</param>
        /// <returns>The hashcode of the string</returns>
        public static int GetDeterministicHashCode(this string val) {
            // Characters at even indices feed hash1 and those at odd indices feed hash2. For an
            // odd length, the break stops before reading past the end. Changing either seed or the
            // final multiplier changes every stored hash.
            unchecked {
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;

                for (int i = 0; i < val.Length; i += 2) {
                    hash1 = ((hash1 << 5) + hash1) ^ val[i];
                    if (i == val.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ val[i + 1];
                }

                int ret = hash1 + (hash2 * 1566083941);
                // 0 is never returned, so callers may use 0 to mean "no hash". An empty string
                // skips the loop and hashes the seeds alone.
                return ret == 0 ? 1 : ret;
            }
        }

        /// <summary>
        /// Converts a hex character (0..F, case insensitive) into the byte value
        /// it represents.  In other words, a = 10, b = 11, c = 12, etc.
        /// </summary>
        /// <param name="c">
        /// The hex character to decode; this should fall between 0..9, a..f,
        /// or A..F.
        /// </param>
        /// <returns>
        /// The byte value of the hex character.
        /// </returns>
        public static byte HexToByte(char c) {
            c = char.ToUpper(c); // make sure the character is in upper-case
            // Input is not checked. '7' gives 7 and 'f' gives 15, while a character such as 'G'
            // yields 16.
            return (byte)(c < 'A' ? c - '0' : 10 + c - 'A');
        }

        #region Floating point precision

        /// <summary>
        /// Determines whether two floating point numbers are equals with an epsilon tolerance
        /// </summary>
        /// <param name="floatA">Floating point A</param>
        /// <param name="floatB">Floating point B</param>
        /// <param name="epsilon">Epsilon for the tolerance.</param>
        /// <returns>True if the floatting point are within Epsilon, false otherwise</returns>
        public static bool WithinEpsilon(float floatA, float floatB, float epsilon = 0.0001f) {
            // Strict comparison: a difference exactly equal to epsilon counts as not equal. The
            // vector overloads use the default 0.0001.
            return (Math.Abs(floatA - floatB) < epsilon);
        }

        /// <summary>
        /// Determines whether two vectors2 are equals with an epsilon tolerance
        /// </summary>
        /// <param name="vA">Vector 2 A</param>
        /// <param name="vB">Vector 2 B</param>
        /// <returns>True if the floatting point are within epsilon, false otherwise</returns>
        public static bool WithinEpsilon(Vector2 vA, Vector2 vB) {
            return WithinEpsilon(vA.X, vB.X)
                && WithinEpsilon(vA.Y, vB.Y);
        }

        /// <summary>
        /// Determines whether two vectors3 are equals with an epsilon tolerance
        /// </summary>
        /// <param name="vA">Vector 3 A</param>
        /// <param name="vB">Vector 3 B</param>
        /// <returns>True if the floatting point are within epsilon, false otherwise</returns>
        public static bool WithinEpsilon(Vector3 vA, Vector3 vB) {
            return WithinEpsilon(vA.X, vB.X)
                && WithinEpsilon(vA.Y, vB.Y)
                && WithinEpsilon(vA.Z, vB.Z);
        }

        #endregion

        #region Randomness

        /// <summary>
        /// Maps a value in a segment onto the line from start to end.
        /// </summary>
        /// <param name="start">Start of the line</param>
        /// <param name="end">End of the line</param>
        /// <param name="position">Position to map onto the line</param>
        /// <returns>Ratio of the position along the line between 0 .. 1 inclusive, -1 if behind the start.</returns>
        public static float RatioOnPath(Vector2 start, Vector2 end, Vector2 position) {
            // Only the distance along the segment matters; any perpendicular offset is ignored.
            // Example: start (0,0), end (10,0), position (4,3) gives dot 4 and ratio 0.4.
            Vector2 collisionDirection = position - start;

            Vector2 directionNormalized = Vector2.Normalize(end - start);
            float length = (end - start).Length();
            // A zero-length segment makes the normalized direction unusable, so this check returns
            // before it is used.
            if (length == 0)
                return 1; // handling edge case

            float dot = Vector2.Dot(directionNormalized, collisionDirection);

            if (dot < 0)
                return -1; // position is 'behind' the start
            if (dot > length)
                return 1; // poition is 'near' the end

            return (directionNormalized * dot).Length() / length;
        }

        /// <summary>
        /// Maps a value in a segment onto the line from start to end.
        /// </summary>
        /// <param name="start">Start of the line</param>
        /// <param name="end">End of the line</param>
        /// <param name="position">Position to map onto the line</param>
        /// <returns>Ratio of the position along the line between 0 .. 1 inclusive, -1 if behind the start.</returns>
        public static float RatioOnPath(Vector3 start, Vector3 end, Vector3 position) {
            // Z is dropped; the ratio is measured in the XY plane only.
            return RatioOnPath(start.ToVector2(), end.ToVector2(), position.ToVector2());
        }

        /// <summary>
        /// Ensures given integers are ascending
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        public static void EnsureAscending(ref int start, ref int end) {
            if (start > end) {
                int tmp = start;
                start = end;
                end = tmp;
            }
        }

        /// <summary>
        /// Ensures given integers are ascending
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        public static void EnsureAscending(ref float start, ref float end) {
            if (start > end) {
                float tmp = start;
                start = end;
                end = tmp;
            }
        }

        /// <summary>
        /// Ensures given integers are ascending
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        public static void EnsureAscending(ref double start, ref double end) {
            if (start > end) {
                double tmp = start;
                start = end;
                end = tmp;
            }
        }

        /// <summary>
        /// Produce random number inclusively from [start, end]
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <returns>Some random number between [start, end] inclusively.</returns>
        public static int GetRandom(int start, int end) {
            return GetRandom(_random, start, end);
        }

        /// <summary>
        /// Produce random number inclusively from [start, end] with a defined pool
        /// </summary>
        /// <param name="random">Pool to use</param>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <returns>Some random number between [start, end] inclusively using an certain pool.</returns>
        public static int GetRandom(MersenneTwister random, int start, int end) {
            EnsureAscending(ref start, ref end);
            // end + 1 turns the exclusive upper bound of Next into an inclusive one.
            return random.Next(start, end + 1);
        }

        /// <summary>
        /// Produce random number inclusively from [start, end] while excluding the provided number
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <param name="exclude">Exclude this specific number</param>
        /// <returns>Some random number between [start, end] inclusively except the provided excluded number.</returns>
        public static int GetRandomExclude(int start, int end, int exclude) {
            return GetRandomExclude(_random, start, end, exclude);
        }

        /// <summary>
        /// Produce random number inclusively from [start, end]  while excluding the provided number and with a defined pool
        /// </summary>
        /// <param name="random">Pool to use</param>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <param name="exclude">Exclude this specific number</param>
        /// <returns>Some random number between [start, end] inclusively except the provided excluded number using a specific pool.</returns>
        public static int GetRandomExclude(MersenneTwister random, int start, int end, int exclude) {
            EnsureAscending(ref start, ref end);

            // An exclude outside the range changes nothing, so this is a plain inclusive draw.
            if (exclude < start || exclude > end)
                return random.Next(start, end + 1);

            // degenerate case
            if (exclude == start && exclude == end)
                return exclude;

            // Draws from distA + distB slots and skips over exclude, so each remaining value is
            // equally likely. Example: range 2..6 excluding 4 gives slots 0..3; 0 and 1 map to 2
            // and 3, and 2 and 3 map to 5 and 6.
            int distA = exclude - start;
            int distB = end - exclude;

            int rand = random.Next(0, distA + distB);
            if (rand < distA)
                return start + rand;
            else
                return start + 1 + rand;
        }

        /// <summary>
        /// Produce random number inclusively from [start, end]
        /// </summary>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <returns>Some random number between [start, end] inclusively.</returns>
        public static float GetRandom(float start, float end) {
            return GetRandom(_random, start, end);
        }

        /// <summary>
        /// Produce random number inclusively from [start, end] with a defined pool
        /// </summary>
        /// <param name="random">Pool to use</param>
        /// <param name="start">Start of the range</param>
        /// <param name="end">End of the range</param>
        /// <returns>Some random number between [start, end] inclusively using an certain pool.</returns>
        public static float GetRandom(MersenneTwister random, float start, float end) {
            EnsureAscending(ref start, ref end);
            return (float)GetRandom(random) * (end - start) + start;
        }

        public static double GetRandom(double start, double end) {
            EnsureAscending(ref start, ref end);
            // Always uses the default pool; this overload takes no pool parameter.
            return GetRandom() * (end - start) + start;
        }

        /// <summary>
        /// Generates a pair of random number from both vector 2 x and y components as boundaries
        /// </summary>
        /// <param name="start">Vector 2 start min boundaries</param>
        /// <param name="end">End that store the max boundaries</param>
        /// <returns>A random number betwenn start and the end vector</returns>
        public static Vector2 GetRandom(Vector2 start, Vector2 end) {
            // Components are drawn in order X, Y (then Z) from the default pool. After
            // Randomize(seed), that order fixes which numbers each axis receives.
            float x = GetRandom(start.X, end.X);
            float y = GetRandom(start.Y, end.Y);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Getss a random number from a range of vectors 3
        /// </summary>
        /// <param name="start">Starting range</param>
        /// <param name="end">Ending range</param>
        /// <returns>A 3D vector within the range informed in parameters</returns>
        public static Vector3 GetRandom(Vector3 start, Vector3 end) {
            float x = GetRandom(start.X, end.X);
            float y = GetRandom(start.Y, end.Y);
            float z = GetRandom(start.Z, end.Z);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Gets a random angle pair from a start and end AnglePair
        /// </summary>
        /// <param name="start">Start delimiting the boundaries</param>
        /// <param name="end">End delimiting the boundaries</param>
        /// <returns>A random angle pair between the Start and End AnglePair</returns>
        public static AnglePair GetRandom(AnglePair start, AnglePair end) {
            float direction = GetRandom(start.Direction, end.Direction);
            float tilt      = GetRandom(start.Tilt, end.Tilt);
            return new AnglePair(direction, tilt);
        }

        /// <summary>
        /// Get a random entier from the pool
        /// </summary>
        /// <returns>A random integer</returns>
        public static int GetRandomInt() {
            // Draws from the default pool; use the overload that takes a pool for deterministic
            // sequences.
            return _random.Next();
        }

        /// <summary>
        /// Get a random integer from a specific random pool.
        /// </summary>
        /// <param name="random">Random pool to use</param>
        /// <returns>A random integer</returns>
        public static int GetRandomInt(MersenneTwister random) {
            return random.Next();
        }

        /// <summary>
        /// Produce random number inclusively from [0, 1] with the default pool
        /// <see cref="SyrirenMath.DefaultRandomizer"/>
        /// </summary>
        /// <returns>Some random number between [0, 1] with the default behaviour of using <see cref="SyrirenMath.DefaultRandomizer"/> as the default random pool.</returns>
        public static double GetRandom() {
            return _random.NextDouble();
        }

        /// <summary>
        /// Produce random number inclusively from [0, 1] with a defined random pool 
        /// </summary>
        /// <returns>Some random number between [0, 1] with the user's defaine random pool to pick from.</returns>
        public static double GetRandom(MersenneTwister random) {
            return random.NextDouble();
        }

        /// <summary>
        /// Generates a random vector from a given vector and a spread [the number the vector can differ from the original]
        /// </summary>
        /// <param name="dir">Start vector</param>
        /// <param name="spread">Spread defining how much will the original vector will differ</param>
        /// <returns>Randomized vector</returns>
        public static Vector3 GetRandom(this Vector3 dir, float spread) {
            Vector3 v = dir;
            // The result is the input direction made unit length and turned about Z by a random
            // angle in about [-spread/2, spread/2]. The input length is discarded.
            Matrix m = Matrix.CreateRotationZ((float)(GetRandom() - 0.5) * spread);
            v.Normalize();
            v = Vector3.Transform(v, m);

            return v;
        }

        /// <summary>
        /// returns a random integer between a min (inclusive) and a max (inclusive)
        /// </summary>
        /// <param name="rand">Random pool</param>
        /// <param name="start">integer square start</param>
        /// <param name="end">integer square end</param>
        /// <returns>
        /// A random integer between a min (inclusive) and a max (inclusive).
        /// Example : Random(1,3) will randomly return 1,2, or 3
        /// </returns>
        public static int GetRandom(this Random rand, int start, int end) {
            EnsureAscending(ref start, ref end);
            return rand.Next(start, end + 1);
        }

        /// <summary>
        /// Returns a random double between 0 and 1
        /// </summary>
        /// <param name="rand">Random pool</param>
        /// <returns>A random double between 0 and 1</returns>
        public static double GetRandom(this Random rand) {
            return rand.NextDouble();
        }

        /// <summary>
        /// Get the next random number in the golden random sequence. The golden random sequence distributes numbers in the range of [0.0; 1.0]
        /// as evenly as possible while still being highly pseudo-random.
        /// </summary>
        public static double GetNextGoldenRandom() {
            // re-initialize the list of random numbers when we bleed over it
            if (_goldenRandomSequenceIndex >= _goldenRandomSequence.Length) {
                // One draw from the default pool seeds 100 values. Each next value adds the golden
                // ratio modulo 1, which keeps them spread out. Example: 0.2 gives 0.818, then
                // 0.436.
                double startingNumber = GetRandom();
                for (int i = 0; i < _goldenRandomSequence.Length; i++) {
                    _goldenRandomSequence[i] = startingNumber;

                    // Add the Golden Ratio [aka "phi"] (~1.61803) to the previous number of the sequence, then mod by 1.0 to make
                    // sure that we stay in the range of [0.0; 1.0]
                    startingNumber = (startingNumber + 1.61803398875) % 1.0;
                }

                _goldenRandomSequenceIndex = 0;
            }

            return _goldenRandomSequence[_goldenRandomSequenceIndex++];
        }

        #endregion

        #region Discrete math

        /// <summary>
        /// Gives the vector with the absolute value of each component.
        /// </summary>
        /// <param name="v">Vector to make absolute.</param>
        /// <returns>Resulting vector.</returns>
        public static Vector2 Abs(this Vector2 v) {
            return new Vector2(Math.Abs(v.X), Math.Abs(v.Y));
        }

        /// <summary>
        /// Gives the vector with the sign of each component.
        /// </summary>
        /// <param name="v">Vector to make sign.</param>
        /// <returns>Resulting vector.</returns>
        public static Vector2 Sign(this Vector2 v) {
            return new Vector2(Math.Sign(v.X), Math.Sign(v.Y));
        }

        /// <summary>
        /// Finds the intersection point between two lines.
        /// </summary>
        /// <param name="a1">First line start.</param>
        /// <param name="a2">First line end.</param>
        /// <param name="b1">Second line start.</param>
        /// <param name="b2">Second line end.</param>
        /// <param name="intersection">Output value, the point of intersection.</param>
        /// <returns>True if the lines intersect, otherwise false.</returns>
        public static bool Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection) {
            intersection = Vector2.Zero;

            Vector2 a = a2 - a1;
            Vector2 b = b2 - b1;
            // Cross product of the two directions. Zero means parallel, and that includes
            // collinear overlapping segments, which return false.
            float denominator = (a.X * b.Y) - (a.Y * b.X);
            
            // Lines are not parallel
            if (denominator != 0) {
                Vector2 c = b1 - a1;
                float t = ((c.X * b.Y) - (c.Y * b.X)) / denominator;
                // t and u are positions along segments a and b. Both must lie in [0, 1] inclusive,
                // so touching at an endpoint counts as a hit.
                if (t < 0 || t > 1)
                    return false;

                float u = ((c.X * a.Y) - (c.Y * a.X)) / denominator;
                if (u < 0 || u > 1)
                    return false;

                // Return the exact point of intersection
                intersection = a1 + (t * a);
                return true;
            }

            // No collision
            return false;
        }

        /// <summary>
        /// Gives the vector with the absolute value of each component.
        /// </summary>
        /// <param name="v">Vector to make absolute.</param>
        /// <returns>Resulting vector.</returns>
        public static Vector3 Abs(this Vector3 v) {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        /// <summary>
        /// Gives the vector with the sign of each component.
        /// </summary>
        /// <param name="v">Vector to make sign.</param>
        /// <returns>Resulting vector.</returns>
        public static Vector3 Sign(this Vector3 v) {
            return new Vector3(Math.Sign(v.X), Math.Sign(v.Y), Math.Sign(v.Z));
        }

        /// <summary>
        /// Linear interpolation
        /// </summary>
        public static float Lerp(double from, double to, double step) {
            // step is not clamped: 0 gives from, 1 gives to, and values outside [0, 1]
            // extrapolate.
            return (float)(((to - from) * step) + from);
        }

        /// <summary>
        /// Linea interpolation
        /// </summary>
        public static Vector2 Lerp(this Vector2 from, Vector2 to, double step) {
            return new Vector2(
                            Lerp(from.X, to.X, step),
                            Lerp(from.Y, to.Y, step));
        }

        /// <summary>
        /// Linear interpolation
        /// </summary>
        public static Vector3 Lerp(this Vector3 from, Vector3 to, double step) {
            return new Vector3(
                            Lerp(from.X, to.X, step),
                            Lerp(from.Y, to.Y, step),
                            Lerp(from.Z, to.Z, step));
        }

        public static Color Lerp(this Color from, Color to, float step) {
            // Channels are lerped as bytes and divided by 255 to fit Color's float constructor,
            // which expects 0..1.
            return new Color(
                            Lerp(from.R, to.R, step) / 255.0f,
                            Lerp(from.G, to.G, step) / 255.0f,
                            Lerp(from.B, to.B, step) / 255.0f,
                            Lerp(from.A, to.A, step) / 255.0f);
        }

        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step) {
            return from.EaseTo(to, step, EasingType.Quadratic);
        }

        /// <summary>
        /// The same easing type drives both the in and the out halves, and each axis is eased
        /// independently.
        /// </summary>
        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step, EasingType easing) {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseInOut(from.X, to.X, step, easing, easing);
            result.Y = Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            result.Z = Easing.EaseInOut(from.Z, to.Z, step, easing, easing);
            return result;
        }

        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step) {
            return from.EaseTo(to, step, EasingType.Quadratic);
        }

        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step, EasingType easing) {
            Vector2 result = Vector2.Zero;
            result.X = Easing.EaseInOut(from.X, to.X, step, easing, easing);
            result.Y = Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            return result;
        }

        /// <summary>
        /// ease in 
        /// </summary>
        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step) {
            return from.EaseInTo(to, step, EasingType.Quadratic);
        }

        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step, EasingType easing) {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseIn(from.X, to.X, step, easing);
            result.Y = Easing.EaseIn(from.Y, to.Y, step, easing);
            result.Z = Easing.EaseIn(from.Z, to.Z, step, easing);
            return result;
        }

        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step) {
            return from.EaseOutTo(to, step, EasingType.Quadratic);
        }

        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step, EasingType easing) {
            Vector3 result = Vector3.Zero;
            result.X = Easing.EaseOut(from.X, to.X, step, easing);
            result.Y = Easing.EaseOut(from.Y, to.Y, step, easing);
            result.Z = Easing.EaseOut(from.Z, to.Z, step, easing);
            return result;
        }

        /// <summary>
        /// Transforms an angle expressed into degree into its corresponding angle expressed into radian
        /// </summary>
        /// <param name="degree">Angle expressed in degree</param>
        /// <returns>Angle converted into radian</returns>
        public static float DegreeToRadian(float degree) {
            // RadianToDegree divides by the same factor, so the two conversions are inverses up to
            // float rounding.
            return 0.017453292f * degree;
        }

        /// <summary>
        /// Transforms an angle pair expressed into degrees into its corresponding angle pair expressed into radian
        /// </summary>
        /// <param name="anglePair">AnglePair expressed in degrees</param>
        /// <returns>AnglePair converted into radian</returns>
        public static AnglePair DegreeToRadian(AnglePair anglePair) {
            return new AnglePair(DegreeToRadian(anglePair.Direction), DegreeToRadian(anglePair.Tilt));
        }

        /// <summary>
        /// Transforms an angle expressed into radian into its corresponding angle expressed into degrees
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>Angle converted into degree</returns>
        public static float RadianToDegree(float radian) {
            return radian / 0.017453292f;
        }

        /// <summary>
        /// Transforms an angle pair expressed into radians into its corresponding angle pair expressed into degrees
        /// </summary>
        /// <param name="anglesInDegrees">AnglePair expressed in radian</param>
        /// <returns>AnglePAir converted into degree</returns>
        public static AnglePair RadianToDegree(AnglePair anglesInDegrees) {
            return new AnglePair(RadianToDegree(anglesInDegrees.Direction), RadianToDegree(anglesInDegrees.Tilt));
        }

        /// <summary>
        /// Snaps an angle to the nearest sixteenth Tau
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>Snapped angle expressed in radian</returns>
        public static float SnapAngleToSixteenthTau(float radian) {
            // The remainder picks the nearer multiple, and an exact half step rounds up. Example
            // with QuarterTau: 1.0 has remainder 1.0, which is at least EighthTau, so the result
            // is QuarterTau.
            float angleNormalized = radian % SixteenthTau;

            if (angleNormalized < ThirtysecondthTau) {
                return radian - angleNormalized;
            }
            else {
                radian += SixteenthTau;
                return radian - angleNormalized;
            }
        }

        /// <summary>
        /// Snaps an angle expressed in radian to the nearest eight Tau
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>Snapped angle expressed in radian</returns>
        public static float SnapAngleToEighthTau(float radian) 
        {
            float angleNormalized = radian % EighthTau;

            if (angleNormalized < SixteenthTau)
            {
                return radian - angleNormalized;
            }
            else
            {
                radian += EighthTau;
                return radian - angleNormalized;
            }
        }

        /// <summary>
        /// Snaps an angle expressed in radian to the nearest quarter Tau
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>Snapped angle expressed in radian</returns>
        public static float SnapAngleToQuarterTau(float radian) {
            float angleNormalized = radian % QuarterTau;

            if (angleNormalized < EighthTau) {
                return radian - angleNormalized;
            }
            else {
                radian += QuarterTau;
                return radian - angleNormalized;
            }
        }

        /// <summary>
        /// Generates a 2D vector from an angle expressed in radian
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>2D Vector obtained from the angle</returns>
        public static Vector2 Vector2FromAngle(float radian) {
            Vector2 angleBasedVector = new Vector2((float)Math.Cos(radian), (float)Math.Sin(radian));

            // Cosine and sine of a float quarter turn leave residues near 1e-8. Zeroing them gives
            // exact axis vectors: QuarterTau yields (0, 1).
            if (Math.Abs(angleBasedVector.X) < 1E-07f) {
                angleBasedVector.X = 0f;
            }
            if (Math.Abs(angleBasedVector.Y) < 1E-07f) {
                angleBasedVector.Y = 0f;
            }

            return angleBasedVector;
        }

        /// <summary>
        /// Generates a 3D vector from an angle expressed in radian
        /// </summary>
        /// <param name="radian">Angle expressed in radian</param>
        /// <returns>3D Vector obtained from the angle</returns>
        public static Vector3 Vector3FromAngle(float radian) {
            return Vector2FromAngle(radian).ToVector3();
        }

        /// <summary>
        /// Generates a 3D vector from an AnglePair
        /// </summary>
        /// <param name="anglePair">AnglePair to use to generate the 3D Vector</param>
        /// <returns>A 3D vector resulting of the transformation of the AnglePair</returns>
        public static Vector3 Vector3FromAnglePair(AnglePair anglePair) {
            Vector2 directionVector = Vector2FromAngle(anglePair.Direction);

            // The quarter-turn offset makes Z equal to sin(Tilt) and scales XY by cos(Tilt). Tilt
            // 0 is horizontal and positive tilt points toward +Z, which matches ElevationAngle.
            double tilt = anglePair.Tilt + Math.PI / 2;
            if (Math.Abs(tilt) < 1E-07f) {
                tilt = 0f;
            }
            float tiltSin = (float)Math.Sin(tilt);
            float tiltCos = -(float)Math.Cos(tilt);

            return new Vector3(directionVector.X * tiltSin, directionVector.Y * tiltSin, tiltCos);
        }

        #endregion

        #region Physic

        /// <summary>
        /// Intersects two axis aligned boxes taking into accounts collision on Y and Z depth
        /// </summary>
        /// <param name="hitboxA">Box A</param>
        /// <param name="positionYA">Down position of the Box A</param>
        /// <param name="depthYA">Depth of the Box A</param>
        /// <param name="hitboxB">Box B</param>
        /// <param name="positionYB">Down position of the Box B</param>
        /// <param name="depthYB">Depth of the Box B</param>
        /// <returns>True if the two boxes intersect, false otherwise.</returns>
        public static bool IntersectHitboxes(Rectangle hitboxA, float positionYA, Range depthYA, Rectangle hitboxB, float positionYB, Range depthYB)
        {
            // Check if distances between the boxes overlap
            // [X] Width [left, right] Axis alligned box test
            if (hitboxA.X < (hitboxB.X + hitboxB.Width) && hitboxB.X < (hitboxA.X + hitboxA.Width)) {
                // Each vertical span is [p - Height, p], where p = positionY - hitbox.Y. Example:
                // A with p 10 and Height 5 is [5,10]; B with p 4 and Height 3 is [1,4]; 4 is not
                // above 5, so they miss.
                float positionFromZeroHitboxA = positionYA - hitboxA.Y;
                float positionFromZeroHitboxB = positionYB - hitboxB.Y;

                // [Y] Height [Down, Top] Axis alligned box test
                if (positionFromZeroHitboxA > (positionFromZeroHitboxB - hitboxB.Height)
                    && positionFromZeroHitboxB > (positionFromZeroHitboxA - hitboxA.Height)) {
                    // [Z] Depth [front, back] axis, cant use Axis alligned box, it's not the right math
                    if (depthYA.Intersects(depthYB))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Intersects two axis aligned boxes
        /// </summary>
        /// <param name="aMin">Min vector</param>
        /// <param name="aMax">Max vector</param>
        /// <param name="bMin">Min vector</param>
        /// <param name="bMax">Max vector</param>
        /// <returns>True if the input box intersects, false otherwise</returns>
        public static bool IntersectBoxes(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) {
            // Inclusive on every axis: shared faces count as intersecting, unlike
            // IntersectHitboxes.
            return (aMin.X <= bMax.X && aMax.X >= bMin.X) &&
                   (aMin.Y <= bMax.Y && aMax.Y >= bMin.Y) &&
                   (aMin.Z <= bMax.Z && aMax.Z >= bMin.Z);
        }

        /// <summary>
        /// Intersects an axis aligned boxes with a sphere
        /// </summary>
        /// <param name="sphereOrigin">Sphere origin</param>
        /// <param name="sphereRadius">Sphere size</param>
        /// <param name="hitboxOrigin">Box origin</param>
        /// <param name="hitbox">Box bounding box</param>
        /// <param name="hitboxDepth">Box depth</param>
        /// <param name="nearestPoint">Nearest point on a collision with the box</param>
        /// <returns>True if the input box instersect the sphere, false otherwise</returns>
        public static bool IntersectSphereHitbox(Vector3 sphereOrigin, float sphereRadius, Vector3 hitboxOrigin, Rectangle hitbox, Range hitboxDepth, ref Vector3? nearestPoint) {
            // Clamping the sphere centre into the box on each axis gives the closest point of the
            // box. World Y is matched against the depth range, and world Z against the rectangle's
            // vertical span negated, since screen Y grows downward.
            float x = Math.Max(hitboxOrigin.X + hitbox.Left, Math.Min(sphereOrigin.X, hitboxOrigin.X + hitbox.Right));
            float y = Math.Max(hitboxOrigin.Y + hitboxDepth.Min, Math.Min(sphereOrigin.Y, hitboxOrigin.Y + hitboxDepth.Max));
            float z = Math.Max(hitboxOrigin.Z + -hitbox.Bottom, Math.Min(sphereOrigin.Z, hitboxOrigin.Z + -hitbox.Top));

            if (nearestPoint != null)
                nearestPoint = new Vector3(x, y, z);

            // Strictly inside the radius: a sphere that only touches the box surface misses, and a
            // zero radius never hits.
            return (((x - sphereOrigin.X) * (x - sphereOrigin.X)) +
                   ((y - sphereOrigin.Y) * (y - sphereOrigin.Y)) +
                   ((z - sphereOrigin.Z) * (z - sphereOrigin.Z)) < sphereRadius * sphereRadius);
        }

        #endregion

        #region Oriented math

        /// <summary>
        /// Returns rotated vector
        /// </summary>
        /// <param name="vector">Vector that needs to be rotated</param>
        /// <param name="angle">Angle in radians</param>
        /// <returns>Rotated vector</returns>
        public static Vector2 GetRotated(this Vector2 vector, float angle) {
            Vector2 newPoint = Vector2.Zero;
            // A positive angle turns +X toward +Y. In Y-down screen space this looks clockwise.
            // Example: (1,0) by QuarterTau gives about (0,1).
            newPoint.X = (float)(vector.X * Math.Cos(angle) - vector.Y * Math.Sin(angle));
            newPoint.Y = (float)(vector.X * Math.Sin(angle) + vector.Y * Math.Cos(angle));
            return newPoint;
        }

        /// <summary>
        /// Return the angle of the given vector
        /// ensure the angle i never less than 0
        /// </summary>
        /// <param name="vector">Vector to calculate angle</param>
        public static float Angle(this Vector2 vector) {
            float angle = (float)Math.Atan2(vector.Y, vector.X);

            if (Math.Abs(angle - Tau) < float.Epsilon) {
                angle = 0;
            }
            // Atan2 returns (-PI, PI]. Negative values are shifted by Tau so results lie in [0,
            // Tau).
            if (angle < 0) {
                angle = Tau + angle;
            }

            return angle;
        }

        /// <summary>
        /// Return the angle of the given vector
        /// ensure the angle i never less than 0
        /// </summary>
        /// <param name="vector">Vector to calculate angle</param>
        public static float Angle(this Vector3 vector) {
            return vector.ToVector2().Angle();
        }

        /// <summary>
        /// Computes the angle a given vector is looking to a point
        /// </summary>
        public static float AngleTo(this Vector2 self, Vector2 other) {
            Vector2 point = other - self;
            if (point == Vector2.Zero)
                return 0;

            return point.Angle();
        }

        /// <summary>
        /// Returns the angle between an existing vector and a specified vector
        /// </summary>
        public static float AngleFrom(this Vector2 self, Vector2 other) {
            Vector2 point = self - other;
            if (point == Vector2.Zero)
                return 0;

            return point.Angle();
        }

        /// <summary>
        /// Return the angle from vector a to vector b
        /// result is between [-PI; PI]
        /// </summary>
        /// <param name="a">Vector a</param>
        /// <param name="b">Vector b</param>
        public static float AngleBetween(Vector2 a, Vector2 b) {
            // A zero vector has no direction, so 0 is returned.
            if (a == Vector2.Zero || b == Vector2.Zero) {
                return 0;
            }

            a.Normalize();
            b.Normalize();

            // The raw difference can fall anywhere in (-Tau, Tau); it is wrapped to the signed
            // shorter turn. Example: angles 0.1 and 6.2 give 6.1, which becomes about -0.18.
            float angle = b.Angle() - a.Angle();

            if (angle > HalfTau) {
                angle = angle - Tau;
            }
            else if (angle < -HalfTau) {
                angle = Tau + angle;
            }

            return angle;
        }

        /// <summary>
        /// Return the angle from the firection to the firection to ground.
        /// result is between [0; -PI/2]
        /// </summary>
        /// <param name="v">Vector</param>
        public static float ElevationAngle(this Vector3 v) {
            if (v == Vector3.Zero) {
                return 0;
            }

            // acos(-z/len) - PI/2 equals asin(z/len): +Z gives PI/2, a flat vector gives 0, and -Z
            // gives -PI/2. The clamp keeps float rounding of the ratio inside acos's domain.
            float angle = (float)Math.Acos(SyrirenMath.Clamp(-v.Z / v.Length(), -1.0f, 1.0f)) - MathHelper.PiOver2;
            if (Math.Abs(angle) < 1E-07f) {
                angle = 0;
            }
            return angle;
        }

        /// <summary>
        /// Returns an <see cref="AnglePair"/> that contains angle values from a Vector3.
        /// They can be converted back to a Vector3 using this same structure.
        /// The first angle is the direction angle as if the Vector3 were completely flat (and first <see cref="AnglePair.Direction"/> = 0).
        /// The second angle is the elevation angle that increases with height and decreases with depth.
        /// </summary>
        public static AnglePair GetAnglePair(this Vector3 value) {
            // Direction ignores Z and elevation comes from Z. Vector3FromAnglePair rebuilds a unit
            // vector from the pair.
            float direction = value.Angle();
            float elevation = value.ElevationAngle();
            return new AnglePair(direction, elevation);
        }

        public static float Dot(this Vector2 v1, Vector2 v2) {
            return Vector2.Dot(v1, v2);
        }

        #endregion

        #region Normalize ext

        /// <summary>
        /// Safe normalize
        /// </summary>
        public static Vector2 NormalizedOrZero(this Vector2 value) {
            return value != Vector2.Zero ? Vector2.Normalize(value) : value;
        }

        /// <summary>
        /// Safe normalize
        /// </summary>
        public static Vector3 NormalizedOrZero(this Vector3 value) {
            return value != Vector3.Zero ? Vector3.Normalize(value) : value;
        }

        /// <summary>
        /// Safe normalize
        /// </summary>
        public static Vector4 NormalizedOrZero(this Vector4 value) {
            return value != Vector4.Zero ? Vector4.Normalize(value) : value;
        }

        #endregion

        #region Clamp ext

        /// <summary>
        /// Clamp between min,max
        /// </summary>
        public static int Clamp(this int value, int min, int max) {
            // make sure max is the text max
            if (max < min) {
                int tmp = max;
                max = min;
                min = tmp;
            }

            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Clamps between float min and max values
        /// </summary>
        public static float Clamp(this float value, float min, float max) {
            // make sure max is the text max
            if (max < min) {
                float tmp = max;
                max = min;
                min = tmp;
            }

            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Clamps between range min and max values
        /// </summary>
        public static float Clamp(this float value, Range range) {
            // The range's bounds are used as given and are not reordered.
            if (value < range.Min) {
                return range.Min;
            }
            if (value > range.Max) {
                return range.Max;
            }
            return value;
        }

        /// <summary>
        /// Clamps between double min and max values
        /// </summary>
        public static double Clamp(this double value, double min, double max) {
            // make sure max is the text max
            if (max < min) {
                double tmp = max;
                max = min;
                min = tmp;
            }

            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        public static Vector2 Clamp(this Vector2 value, Rectangle rect) {
            // Right and Bottom (X + Width, Y + Height) are reachable here, though
            // Rectangle.Contains treats them as outside.
            if (value.X < rect.Left) {
                value.X = rect.Left;
            }
            else if (value.X > rect.Right) {
                value.X = rect.Right;
            }

            if (value.Y < rect.Top) {
                value.Y = rect.Top;
            }
            else if (value.Y > rect.Bottom) {
                value.Y = rect.Bottom;
            }

            return value;
        }

        public static Vector3 Clamp(this Vector3 value, Rectangle rect) {
            return value.ToVector2().Clamp(rect).ToVector3();
        }

        /// <summary>
        /// Clamps between vector2 min and max
        /// </summary>
        public static Vector2 Clamp(this Vector2 value, Vector2 min, Vector2 max) {
            return new Vector2(
                value.X.Clamp(min.X, max.X),
                value.Y.Clamp(min.Y, max.Y)
            );
        }

        /// <summary>
        /// Clamps between vector3 min and max
        /// </summary>
        public static Vector3 Clamp(this Vector3 value, Vector3 min, Vector3 max) {
            return new Vector3(
                value.X.Clamp(min.X, max.X),
                value.Y.Clamp(min.Y, max.Y),
                value.Z.Clamp(min.Z, max.Z)
            );
        }

        public static Vector2 ClampToAbsoluteMin(this Vector2 value, Vector2 min) {
            if (Math.Abs(value.X) < Math.Abs(min.X)) {
                // The magnitude is raised to |min| and the sign is kept. A zero component takes
                // min's sign: value 0 with min -1 gives -1, and value 0.2 with min -1 gives 1.
                value.X = Math.Abs(min.X) * Math.Sign(value.X == 0 ? min.X : value.X);
            }
            if (Math.Abs(value.Y) < Math.Abs(min.Y)) {
                value.Y = Math.Abs(min.Y) * Math.Sign(value.Y == 0 ? min.Y : value.Y);
            }
            return value;
        }

        public static Vector3 ClampToAbsoluteMin(this Vector3 value, Vector3 min) {
            if (Math.Abs(value.X) < Math.Abs(min.X)) {
                value.X = Math.Abs(min.X) * Math.Sign(value.X == 0 ? min.X : value.X);
            }
            if (Math.Abs(value.Y) < Math.Abs(min.Y)) {
                value.Y = Math.Abs(min.Y) * Math.Sign(value.Y == 0 ? min.Y : value.Y);
            }
            if (Math.Abs(value.Z) < Math.Abs(min.Z)) {
                value.Z = Math.Abs(min.Z) * Math.Sign(value.Z == 0 ? min.Z : value.Z);
            }
            return value;
        }

        public static Vector2 ClampToAbsoluteMax(this Vector2 value, Vector2 max) {
            // The magnitude is lowered to |max| and the sign is kept: value -5 with max 2 gives
            // -2.
            if (Math.Abs(value.X) > Math.Abs(max.X)) {
                value.X = Math.Abs(max.X) * Math.Sign(value.X == 0 ? max.X : value.X);
            }
            if (Math.Abs(value.Y) > Math.Abs(max.Y)) {
                value.Y = Math.Abs(max.Y) * Math.Sign(value.Y == 0 ? max.Y : value.Y);
            }
            return value;
        }

        public static Vector3 ClampToAbsoluteMax(this Vector3 value, Vector3 max) {
            if (Math.Abs(value.X) > Math.Abs(max.X)) {
                value.X = Math.Abs(max.X) * Math.Sign(value.X == 0 ? max.X : value.X);
            }
            if (Math.Abs(value.Y) > Math.Abs(max.Y)) {
                value.Y = Math.Abs(max.Y) * Math.Sign(value.Y == 0 ? max.Y : value.Y);
            }
            if (Math.Abs(value.Z) > Math.Abs(max.Z)) {
                value.Z = Math.Abs(max.Z) * Math.Sign(value.Z == 0 ? max.Z : value.Z);
            }
            return value;
        }

        public static Vector2 ClampToAbsolute(this Vector2 value, Vector2 min, Vector2 max) {
            // Min is applied first, so when |min| exceeds |max|, the max limit wins.
            return value.ClampToAbsoluteMin(min).ClampToAbsoluteMax(max);
        }

        public static Vector3 ClampToAbsolute(this Vector3 value, Vector3 min, Vector3 max) {
            return value.ClampToAbsoluteMin(min).ClampToAbsoluteMax(max);
        }

        #endregion

        #region Modulo ext

        /// <summary>
        /// Positive modulo
        /// </summary>
        public static int PositiveModulo(this int numerator, int denominator) {
            // this is faster than calling math.floor
            int result = numerator % denominator;
            return result < 0 ? result + denominator : result;
        }

        /// <summary>
        /// Positive modulo
        /// </summary>
        public static float PositiveModulo(this float numerator, float denominator) {
            // Floor-based, so the result takes the denominator's sign: -0.5 with 1 gives 0.5.
            return numerator - (float)Math.Floor(numerator / denominator) * denominator;
        }

        /// <summary>
        /// Positive modulo
        /// </summary>
        public static double PositiveModulo(this double numerator, double denominator) {
            return numerator - Math.Floor(numerator / denominator) * denominator;
        }

        public static float SnapToFraction(float value, int stepCount) {
            // Example: 0.37 with 4 steps gives round(1.48) = 1, so 0.25. Midpoints go away from
            // zero, so 0.375 gives 0.5.
            stepCount = Math.Max(stepCount, 1);
            return (float)Math.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }

        public static double SnapToFraction(double value, int stepCount) {
            return Math.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }
        
        #endregion

        #region Conversion

        public static Point ToPoint(this Vector3 vect) {
            // The int cast truncates toward zero: -0.5 becomes 0. Contains and Union inherit this.
            return new Point((int)vect.X, (int)vect.Y);
        }

        public static Point ToPoint(this Vector2 vect) {
            return new Point((int)vect.X, (int)vect.Y);
        }

        public static Vector2 ToVector2(this Point pts) {
            return new Vector2(pts.X, pts.Y);
        }

        public static Vector2 ToVector2(this Vector3 vect) {
            return new Vector2(vect.X, vect.Y);
        }

        public static Vector3 ToVector3(this Vector2 vect) {
            return new Vector3(vect.X, vect.Y, 0);
        }

        /// <summary>
        /// Height (Z) raises a point on screen, so it is subtracted from Y. To3D undoes this
        /// exactly: (x, y) gives (x, 0, -y), which gives back (x, y).
        /// </summary>
        public static Vector2 To2D(this Vector3 vect) {
            return new Vector2(vect.X, vect.Y - vect.Z);
        }

        public static Vector3 To3D(this Vector2 vect) {
            return new Vector3(vect.X, 0, -vect.Y);
        }

        public static string ToString(this Vector3 vect, int precision) {
            string format = "F" + precision;

            StringBuilder buffer = new StringBuilder(32);
            buffer.Append("{X:");
            // The number uses the current culture, so the decimal separator can differ between
            // machines.
            buffer.Append(vect.X.ToString(format));
            buffer.Append(" Y:");
            buffer.Append(vect.Y.ToString(format));
            buffer.Append(" Z:");
            buffer.Append(vect.Z.ToString(format));
            buffer.Append("}");

            return buffer.ToString();
        }

        #endregion

        #region Offset extension

        public static Vector2 InvertX(this Vector2 vect) {
            vect.X = -vect.X;
            return vect;
        }

        public static Vector3 InvertX(this Vector3 vect) {
            vect.X = -vect.X;
            return vect;
        }

        public static Vector2 Offset(this Vector2 vect, Vector2 offset) {
            return new Vector2(vect.X + offset.X, vect.Y + offset.Y);
        }

        public static Vector2 Offset(this Vector2 vect, float X, float Y) {
            return new Vector2(vect.X + X, vect.Y + Y);
        }

        public static Vector2 InvertFacing(this Vector2 vect, bool isFacingRight) {
            if (!isFacingRight) {
                return vect.InvertX();
            }
            return vect;
        }

        public static Vector3 InvertFacing(this Vector3 vect, bool isFacingRight) {
            if (!isFacingRight) {
                return vect.InvertX();
            }
            return vect;
        }

        public static bool IsFacingTarget(Vector3 selfPosition, bool selfHorizontalFlipped, Vector3 targetPosition) {
            // selfHorizontalFlipped means facing left. Facing holds when the target is to the left
            // while flipped, or at or right of self while not flipped; equal X counts as right.
            return selfHorizontalFlipped == (targetPosition.X < selfPosition.X);
        }

        public static bool GetFlipToTarget(this Vector2 selfPosition, Vector2 targetPosition) {
            return (targetPosition.X < selfPosition.X);
        }

        public static bool GetFlipToTarget(this Vector3 selfPosition, Vector3 targetPosition) {
            return (targetPosition.X < selfPosition.X);
        }

        public static Vector2 GetFloor(this Vector2 vect) {
            return new Vector2((float)Math.Floor(vect.X), (float)Math.Floor(vect.Y));
        }

        public static Vector3 GetFloor(this Vector3 vect) {
            return new Vector3((float)Math.Floor(vect.X), (float)Math.Floor(vect.Y), (float)Math.Floor(vect.Z));
        }

        public static Vector2 GetCeiling(this Vector2 vect) {
            return new Vector2((float)Math.Ceiling(vect.X), (float)Math.Ceiling(vect.Y));
        }

        public static Vector3 GetCeiling(this Vector3 vect) {
            return new Vector3((float)Math.Ceiling(vect.X), (float)Math.Ceiling(vect.Y), (float)Math.Ceiling(vect.Z));
        }

        public static Vector2 GetRound(this Vector2 vect) {
            return new Vector2((float)Math.Round(vect.X), (float)Math.Round(vect.Y));
        }

        public static Vector3 GetRound(this Vector3 vect) {
            return new Vector3((float)Math.Round(vect.X), (float)Math.Round(vect.Y), (float)Math.Round(vect.Z));
        }

        public static Vector2 Truncate(this Vector2 vect) {
            return new Vector2((float)Math.Truncate(vect.X), (float)Math.Truncate(vect.Y));
        }

        public static Vector3 Truncate(this Vector3 vect) {
            return new Vector3((float)Math.Truncate(vect.X), (float)Math.Truncate(vect.Y), (float)Math.Truncate(vect.Z));
        }

        /// <summary>
        /// Left and Right are ints, so the integer inclusive overload is used: coordinates are
        /// whole numbers and may equal Right or Bottom. Rectangle.Contains treats those as outside.
        /// </summary>
        public static Vector2 GetRandom(this Rectangle range) {
            return new Vector2 {
                X = GetRandom(range.Left, range.Right),
                Y = GetRandom(range.Top, range.Bottom)
            };
        }

        public static Vector2 GetRandom(this Rectangle range, MersenneTwister random) {
            return new Vector2 {
                X = GetRandom(random, range.Left, range.Right),
                Y = GetRandom(random, range.Top, range.Bottom)
            };
        }

        public static Vector3 ToVector3(this Point pts) {
            return new Vector3(pts.X, pts.Y, 0);
        }

        #endregion

        #region Offset

        public static Vector3 Offset(this Vector3 vect, Vector3 offset) {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z + offset.Z);
        }

        public static Vector3 Offset(this Vector3 vect, Vector2 offset) {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z);
        }

        public static Vector3 Offset(this Vector3 vect, float X, float Y) {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z);
        }

        public static Vector3 Offset(this Vector3 vect, float X, float Y, float Z) {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z + Z);
        }
        #endregion offset

        #region With component

        public static Vector2 WithX(this Vector2 v, float value) { return new Vector2(value, v.Y); }

        public static Vector2 WithY(this Vector2 v, float value) { return new Vector2(v.X, value); }

        public static Vector2 WithItem(this Vector2 v, int idx, float value) {
            // An index other than 0 or 1 leaves the vector unchanged, and GetItem returns 0 for
            // it.
            switch (idx) {
                case 0: return v.WithX(value);
                case 1: return v.WithY(value);
            }
            return v;
        }

        public static void SetItem(ref Vector2 v, int index, float value) {
            switch (index) {
                case 0:
                    v.X = value;
                    break;
                case 1:
                    v.Y = value;
                    break;
            }
        }

        public static float GetItem(this Vector2 v, int index) {
            switch (index) {
                case 0: return v.X;
                case 1: return v.Y;
            }
            return 0;
        }

        public static Vector3 WithX(this Vector3 v, float value) { return new Vector3(value, v.Y, v.Z); }

        public static Vector3 WithY(this Vector3 v, float value) { return new Vector3(v.X, value, v.Z); }

        public static Vector3 WithZ(this Vector3 v, float value) { return new Vector3(v.X, v.Y, value); }

        public static Vector3 WithItem(this Vector3 v, int index, float value) {
            switch (index) {
                case 0: return v.WithX(value);
                case 1: return v.WithY(value);
                case 2: return v.WithZ(value);
            }
            return v;
        }

        public static void SetItem(ref Vector3 v, int index, float value) {
            switch (index) {
                case 0:
                    v.X = value;
                    break;
                case 1:
                    v.Y = value;
                    break;
                case 2:
                    v.Z = value;
                    break;
            }
        }

        public static float GetItem(this Vector3 v, int index) {
            switch (index) {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
            }
            return 0;
        }

        public static Vector4 WithX(this Vector4 v, float value) { return new Vector4(value, v.Y, v.Z, v.W); }

        public static Vector4 WithY(this Vector4 v, float value) { return new Vector4(v.X, value, v.Z, v.W); }

        public static Vector4 WithZ(this Vector4 v, float value) { return new Vector4(v.X, v.Y, value, v.W); }

        public static Vector4 WithW(this Vector4 v, float value) { return new Vector4(v.X, v.Y, v.Z, value); }

        public static Rectangle RectFrom(Vector2 pos, Vector2 size) {
            // Each value is truncated toward zero.
            return new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
        }

        public static Rectangle WithX(this Rectangle r, int value) { return new Rectangle(value, r.Y, r.Width, r.Height); }

        public static Rectangle WithY(this Rectangle r, int value) { return new Rectangle(r.X, value, r.Width, r.Height); }

        public static Rectangle WithWidth(this Rectangle r, int value) { return new Rectangle(r.X, r.Y, value, r.Height); }

        public static Rectangle WithHeight(this Rectangle r, int value) { return new Rectangle(r.X, r.Y, r.Width, value); }

        public static Rectangle WithPosition(this Rectangle r, Vector2 pos) { return new Rectangle((int)pos.X, (int)pos.Y, r.Width, r.Height); }

        public static Rectangle WithSize(this Rectangle r, Vector2 size) { return new Rectangle(r.X, r.Y, (int)size.X, (int)size.Y); }

        #endregion

        #region With transformation

        /// <summary>
        /// Mirrors the span around X = 0: X 10 with Width 4 covers [10,14) and becomes X -14,
        /// covering [-14,-10).
        /// </summary>
        public static Rectangle Flip(this Rectangle rect, bool isFacingRight) {
            if (!isFacingRight)
                rect.X = -(rect.Width + rect.X);
            return rect;
        }

        public static Rectangle Scale(this Rectangle rect, float scale) {
            // Each field is truncated on its own, so the right edge of the scaled box can differ
            // by a pixel from scaling Right directly.
            rect.X = (int)(rect.X * scale);
            rect.Y = (int)(rect.Y * scale);
            rect.Width = (int)(rect.Width * scale);
            rect.Height = (int)(rect.Height * scale);
            return rect;
        }

        public static Rectangle Resize(this Rectangle rect, Point size) {
            rect.Width = size.X;
            rect.Height = size.Y;
            return rect;
        }

        #endregion

        #region Point and Line intersections

        public static bool Contains(this Rectangle r, Vector2 pos) {
            return r.Contains(pos.ToPoint());
        }

        public static bool Contains(this Rectangle r, Vector3 pos) {
            return r.Contains(pos.ToPoint());
        }

        public static bool IntersectsCircle(this Rectangle r, Vector2 circlePosition, float circleRadius) {
            // Abs folds the circle into one quadrant around the rectangle centre, so one corner
            // test covers all four.
            Vector2 circleDistance = (circlePosition - r.Center.ToVector2()).Abs();

            // Beyond the rectangle grown by the radius, no overlap is possible.
            if (circleDistance.X > (r.Width / 2 + circleRadius)) { return false; }
            if (circleDistance.Y > (r.Height / 2 + circleRadius)) { return false; }

            // Within the half-width or half-height band, the circle overlaps an edge directly.
            // Only the corner region needs the distance check below.
            if (circleDistance.X <= (r.Width / 2)) { return true; }
            if (circleDistance.Y <= (r.Height / 2)) { return true; }

            float cornerDistance_sq = (float)Math.Pow((circleDistance.X - r.Width / 2), 2) +
                                 (float)Math.Pow((circleDistance.Y - r.Height / 2), 2);

            return (cornerDistance_sq <= (float)Math.Pow(circleRadius, 2));
        }

        #endregion

        #region Vector conversion

        public static Vector2 Origin2D(this Rectangle r) {
            return new Vector2(r.X, r.Y);
        }

        public static Vector3 Origin(this Rectangle r) {
            return new Vector3(r.X, r.Y, 0);
        }

        public static Vector2 TopLeft(this Rectangle r) {
            return new Vector2(r.Left, r.Top);
        }

        public static Vector2 TopRight(this Rectangle r) {
            return new Vector2(r.Right, r.Top);
        }

        public static Vector2 BottomLeft(this Rectangle r) {
            return new Vector2(r.Left, r.Bottom);
        }

        public static Vector2 BottomRight(this Rectangle r) {
            return new Vector2(r.Right, r.Bottom);
        }

        public static Vector2 Size(this Rectangle r) {
            return new Vector2(r.Width, r.Height);
        }

        #endregion

        #region SnapToGrid
        public static Vector3 SnapToGrid(this Vector3 v, int grid) {
            // Math.Round rounds halves to even: 12 on grid 8 is 1.5, which gives 16, and 20 is
            // 2.5, which also gives 16. Z is left unchanged.
            v.X = (int)Math.Round(v.X / grid) * grid;
            v.Y = (int)Math.Round(v.Y / grid) * grid;
            return v;
        }

        #endregion

        #region Rectangle ext

        public static Rectangle InflateExt(this Rectangle rect, int horizontalValue, int verticalValue) {
            // Rectangle is a struct, so Inflate changes this copy, which is then returned; the
            // caller's rectangle is unchanged.
            rect.Inflate(horizontalValue, verticalValue);
            return rect;
        }

        public static Rectangle InflateExt(this Rectangle rect, Vector2 amount) {
            rect.Inflate((int)amount.X, (int)amount.Y);
            return rect;
        }

        public static Rectangle OffsetExt(this Rectangle rect, int horizontalValue, int verticalValue) {
            rect.X += horizontalValue;
            rect.Y += verticalValue;
            return rect;
        }

        public static Rectangle OffsetExt(this Rectangle rect, Vector3 pos) {
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;
            return rect;
        }

        public static Rectangle OffsetExt(this Rectangle rect, Vector2 pos) {
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;
            return rect;
        }

        public static Rectangle OffsetExt(this Rectangle rect, Actor2d actor) {
            if (!actor.IsFacingRight) {
                // Mirrored as in Flip before the actor's position is added, so the offset applies
                // to the mirrored box.
                rect.X = -(rect.Width + rect.X);
            }
            return rect.OffsetExt(actor.Position);
        }

        public static Rectangle CenterOn(this Rectangle rect, Vector3 pos) {
            // Truncation toward zero: Width 5 centred at X 10 gives X 7.
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        public static Rectangle CenterOn(this Rectangle rect, Vector2 pos) {
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        public static Rectangle CenterOn(this Rectangle rect, Point pos) {
            rect.X = (int)(pos.X - (rect.Width / 2f));
            rect.Y = (int)(pos.Y - (rect.Height / 2f));
            return rect;
        }

        public static int Surface(this Rectangle rect) {
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// Returns the rectangle extended to include the given point.
        /// </summary>
        /// <param name="rect">Rectangle to extend.</param>
        /// <param name="x">Point X.</param>
        /// <param name="y">Point Y.</param>
        /// <returns>Rectangle containing the point.</returns>
        public static Rectangle Union(this Rectangle rect, float x, float y) {
            return rect.Union(new Vector2(x, y));
        }

        public static Rectangle Union(this Rectangle rect, Vector3 point) {
            return rect.Union(point.ToVector2());
        }

        public static Rectangle Union(this Rectangle rect, Vector2 point) {
            Point p = point.ToPoint();

            if (p.X > rect.Right) {
                rect.Width += (p.X - rect.Right);
            }
            // X and Width change together, so Right stays fixed. Example: X 10 Width 5, point X 7,
            // Width 8 and X 7, Right still 15.
            if (p.X < rect.Left) {
                rect.Width += (rect.Left - p.X);
                rect.X = p.X;
            }
            if (p.Y > rect.Bottom) {
                rect.Height += (p.Y - rect.Bottom);
            }
            if (p.Y < rect.Top) {
                rect.Height += (rect.Top - p.Y);
                rect.Y = p.Y;
            }

            return rect;
        }

        /// <summary>
        /// Rotates a Rectangle around its origin/center by 90 degrees.
        /// </summary>
        public static Rectangle Rotate90D(this Rectangle rect) {
            // Swaps X with Y and Width with Height, a transpose about the diagonal: (2,5,10,3)
            // becomes (5,2,3,10).
            Rectangle result = rect;
            result.X = rect.Y;
            result.Y = rect.X;
            result.Width = rect.Height;
            result.Height = rect.Width;
            return result;
        }

        #endregion

        #region Floating point comparison

        /// <summary>
        /// Approximates floating point equality of Vector2 using <see cref="float.Epsilon"/>.
        /// </summary>
        /// <param name="left">First instance to compare.</param>
        /// <param name="right">Second instance to compare.</param>
        public static bool AlmostEquals(this Vector2 left, Vector2 right) {
            // float.Epsilon is the smallest positive subnormal, so this passes only for equal or
            // next-to-equal components. WithinEpsilon gives a real tolerance.
            return Math.Abs(left.X - right.X) <= float.Epsilon && Math.Abs(left.Y - right.Y) <= float.Epsilon;
        }

        /// <summary>
        /// Approximates floating point equality of Vector3 using <see cref="float.Epsilon"/>.
        /// </summary>
        /// <param name="left">First instance to compare.</param>
        /// <param name="right">Second instance to compare.</param>
        public static bool AlmostEquals(this Vector3 left, Vector3 right) {
            return Math.Abs(left.X - right.X) <= float.Epsilon 
                && Math.Abs(left.Y - right.Y) <= float.Epsilon
                && Math.Abs(left.Z - right.Z) <= float.Epsilon;
        }

        #endregion

        #region BoundingBox

        /// <summary>
        /// Grows rect just enough to hold one scaled and rotated corner. Because TransformBox
        /// starts from Rectangle.Empty at (0,0,0,0), the local origin is always inside the
        /// resulting box, whatever the corners are.
        /// </summary>
        private static Rectangle PivotPoint(Vector2 vec, Rectangle rect, Matrix scaleMatrix, Matrix rotationMatrix) {
            vec = Vector2.Transform(vec, scaleMatrix);
            vec = Vector2.Transform(vec, rotationMatrix);
            vec.X = (float)Math.Round(vec.X);
            vec.Y = (float)Math.Round(vec.Y);

            if (vec.X < rect.X) {
                rect.Width += (int)(rect.X - vec.X);
                rect.X = (int)vec.X;
            }
            if (vec.Y < rect.Y) {
                rect.Height += (int)(rect.Y - vec.Y);
                rect.Y = (int)vec.Y;
            }
            if (vec.X > rect.Right) {
                rect.Width += (int)(vec.X - rect.Right);
            }
            if (vec.Y > rect.Bottom) {
                rect.Height += (int)(vec.Y - rect.Bottom);
            }

            return rect;
        }

        /// <summary>
        /// Horizontal flip mirrors X and negates the rotation, so a mirrored sprite turns the
        /// opposite way. Scale and rotation act about the local origin before the position is
        /// added.
        /// </summary>
        public static Vector2 TransformPoint(this Vector2 point, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped) {
            if (horizontalFlipped) {
                rotation = -rotation;
                point.X = -point.X;
            }

            if (verticalFlipped) {
                point.Y = -point.Y;
            }

            Vector2 pt = point;
            // Skipping the matrices when there is no scale or rotation keeps the flipped point
            // exact.
            if (scale != 1f || rotation != 0) {
                pt = Vector2.Transform(Vector2.Transform(pt, Matrix.CreateScale(scale)), Matrix.CreateRotationZ(rotation));
            }

            return position + pt;
        }

        /// <summary>
        /// Order is scale and rotate about the local origin, then mirror around zero, then move by
        /// the truncated position. A box whose Width is zero or negative is returned as given,
        /// without even the position offset.
        /// </summary>
        public static Rectangle TransformBox(this Rectangle rect, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped) {
            // Only the four corners are transformed. Their bounding box grows with rotation: a
            // 10x10 box at the origin turned by EighthTau gives roughly 14x14.
            if (rect.Width > 0)  {
                if (scale != 1f || rotation != 0) {
                    Rectangle aabb = Rectangle.Empty;
                    Matrix scaleMatrix = Matrix.CreateScale(scale);
                    Matrix rotationMatrix = Matrix.CreateRotationZ(rotation);

                    aabb = PivotPoint(new Vector2(rect.Left, rect.Top), aabb, scaleMatrix, rotationMatrix);
                    aabb = PivotPoint(new Vector2(rect.Right, rect.Top), aabb, scaleMatrix, rotationMatrix);
                    aabb = PivotPoint(new Vector2(rect.Left, rect.Bottom), aabb, scaleMatrix, rotationMatrix);
                    aabb = PivotPoint(new Vector2(rect.Right, rect.Bottom), aabb, scaleMatrix, rotationMatrix);

                    rect = aabb;
                }

                if (horizontalFlipped) {
                    rect.X = -rect.Width - rect.X;
                }
                if (verticalFlipped) {
                    rect.Y = -rect.Height - rect.Y;
                }
                rect.X += (int)position.X;
                rect.Y += (int)position.Y;
            }

            return rect;
        }

        #endregion

        #region Collisions

        /// <summary>
        /// Returns the hit nearest to ray.Start among the enabled edges. When
        /// TestStartContainedByBody is set and the start is inside, the start itself wins, because
        /// no edge can be strictly closer than distance zero.
        /// </summary>
        public static bool Raycast(this Rectangle rect, RayCastInfo ray, out Vector2 intersection) {
            intersection = Vector2.Zero;
            // Min and max are taken so the edge names stay right even if the rectangle has a
            // negative Height.
            float maxY = Math.Max(rect.Bottom, rect.Top);
            float minY = Math.Min(rect.Bottom, rect.Top);

            Vector2 topLeft = new Vector2(rect.Left, minY);
            Vector2 topRight = new Vector2(rect.Right, minY);
            Vector2 botLeft = new Vector2(rect.Left, maxY);
            Vector2 botRight = new Vector2(rect.Right, maxY);

            bool hasIntersect = false;
            Vector2 tempIntersect = Vector2.Zero;

            if (ray.TestStartContainedByBody && rect.Contains(ray.Start)) {
                hasIntersect = true;
                intersection = ray.Start;
            }
            // Ceiling tests the lower edge (larger Y) and Floor tests the upper edge. In Y-down
            // coordinates, a ray moving up meets the underside of a ceiling first.
            if ((ray.TestMask & DirectionTests.Ceiling) != 0 && Intersects(ray.Start, ray.End, botLeft, botRight, out tempIntersect)) {
                // Strict less-than means that on equal distances the edge tested first keeps the
                // hit. The order is ceiling, floor, left, right.
                if (!hasIntersect || (tempIntersect - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared()) {
                    hasIntersect = true;
                    intersection = tempIntersect;
                }
            }
            if ((ray.TestMask & DirectionTests.Floor) != 0 && Intersects(ray.Start, ray.End, topLeft, topRight, out tempIntersect)) {
                if (!hasIntersect || (tempIntersect - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared()) {
                    hasIntersect = true;
                    intersection = tempIntersect;
                }
            }
            if ((ray.TestMask & DirectionTests.Left) != 0 && Intersects(ray.Start, ray.End, topLeft, botLeft, out tempIntersect)) {
                if (!hasIntersect || (tempIntersect - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared()) {
                    hasIntersect = true;
                    intersection = tempIntersect;
                }
            }
            if ((ray.TestMask & DirectionTests.Right) != 0 && Intersects(ray.Start, ray.End, topRight, botRight, out tempIntersect)) {
                if (!hasIntersect || (tempIntersect - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared()) {
                    hasIntersect = true;
                    intersection = tempIntersect;
                }
            }

            return hasIntersect;
        }

        /// <summary>
        /// Get the minimum depth of the intersection of two point with two given range
        /// </summary>
        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB) {
            float halfA = widthA / 2f;
            float halfB = widthB / 2f;

            float centerA = posA + halfA;
            float centerB = posB + halfB;

            float centerOffset = centerA - centerB;
            float minDist = Math.Abs(halfA) + Math.Abs(halfB);

            if (Math.Abs(centerOffset) >= minDist) {
                return 0;
            }

            // Centres that coincide exactly (offset 0) take the negative branch, so A is pushed
            // toward lower values.
            if (centerOffset > 0) {
                return minDist - centerOffset;
            }

            return -minDist - centerOffset;
        }

        /// <summary>
        /// Get the minimum depth of the intersection of two point with two given range
        /// </summary>
        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB, out float pos) {
            pos = 0;
            float halfA = widthA / 2f;
            float halfB = widthB / 2f;

            float centerA = posA + halfA;
            float centerB = posB + halfB;

            float centerOffset = centerA - centerB;
            float minDist = Math.Abs(halfA) + Math.Abs(halfB);

            if (Math.Abs(centerOffset) >= minDist) {
                return 0;
            }

            // pos is A's edge on B's side: its start when A lies past B, otherwise its end. It
            // stays 0 when there is no overlap.
            pos = centerOffset > 0 ? posA : posA + widthA;

            if (centerOffset > 0) {
                return minDist - centerOffset;
            }

            return -minDist - centerOffset;
        }

        public static Vector2 GetMinimumIntersectionDepth(Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB, out Vector2 intersectPos) {
            float x = 0f;
            float y = 0f;
            float depthX = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width, out x);
            float depthY = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height, out y);
            intersectPos = new Vector2(x, y);
            // A zero on either axis means the boxes do not overlap, so both depths are dropped
            // together.
            if (depthX == 0 || depthY == 0)
                return Vector2.Zero;
            return new Vector2(depthX, depthY);
        }

        public static Vector2 GetMinimumIntersectionDepth(Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB) {

            float depthX = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width);
            float depthY = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height);
            if (depthX == 0 || depthY == 0)
                return Vector2.Zero;
            return new Vector2(depthX, depthY);
        }

        /// <summary>
        /// Z of both positions is ignored; only X and Y spans are compared.
        /// </summary>
        public static Vector2 GetMinimumIntersectionDepth(Vector3 posA, Rectangle rectA, Vector3 posB, Rectangle rectB) {
            float depthX = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width);
            float depthY = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height);
            if (depthX == 0 || depthY == 0)
                return Vector2.Zero;
            return new Vector2(depthX, depthY);
        }

        #endregion

        #region Order static

        /// <summary>
        /// Lomuto partition. Elements equal to the pivot go to the low side. It returns the pivot's
        /// final index, with everything before it at or below it and everything after it above it.
        /// The list is reordered in place.
        /// </summary>
        private static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null) where T : IComparable<T>{
            // With rnd, a random element becomes the pivot. Without it, the last element is always
            // the pivot, so already-sorted input takes quadratic time.
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            var pivot = list[end];
            int lastLow = start - 1;
            for (int i = start; i < end; i++) {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }
            list.Swap(end, ++lastLow);
            return lastLow;
        }

        /// <summary>
        /// n is a zero-based rank, and the list is reordered in place. An empty list has no valid
        /// index, so the first access throws.
        /// </summary>
        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null) where T : IComparable<T> {
            return list.NthOrderStatistic(n, 0, list.Count - 1, rnd);
        }

        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd) where T : IComparable<T> {
            // Iterative quickselect: only the side holding rank n is partitioned again, until the
            // pivot lands exactly on n.
            while (true) {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        public static void Swap<T>(this IList<T> list, int i, int j) {
            // Equal indices return early, so no element is read or written.
            if (i == j)
                return;

            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }

        /// <summary>
        /// Find the median, but does not sort the list
        /// </summary>
        public static T Median<T>(this IList<T> list) where T : IComparable<T> {
            // For even counts this picks the lower middle: Count 4 gives index 1. The list passed
            // in is reordered, though not fully sorted.
            return list.NthOrderStatistic((list.Count - 1) / 2);
        }

        public static double Median<T>(this IEnumerable<T> sequence, Func<T, double> getValue) {
            // The values are copied into a new list, so the source sequence is never reordered.
            // Even counts also give the lower middle value.
            var list = sequence.Select(getValue).ToList();
            var mid = (list.Count - 1) / 2;
            return list.NthOrderStatistic(mid);
        }

        #endregion
    }
}
