using System;
using CalteRia.Helper;

namespace Syriren.RandomInternals
{
    public static class RandomSeed
    {
        /// <summary>
        /// Calls made within the same tick return the same seed.
        /// </summary>
        public static int Time()
        {
            return Environment.TickCount;
        }

        public static int Guid()
        {
            return Environment.TickCount ^ SyrirenMath.GetDeterministicHashCode(global::System.Guid.NewGuid().ToString());
        }

        static readonly object Lock = new object();
        static readonly Random MasterRng = new Random();

        /// <summary>
        /// Root level seed mixing a shared generator, the tick count and a new GUID.
        /// </summary>
        public static int Robust()
        {
            // System.Random is not thread-safe, so concurrent callers are serialized here.
            lock (Lock)
            {
                int seed = NextFullRangeInt32(MasterRng) ^ Environment.TickCount;
                seed = seed ^ SyrirenMath.GetDeterministicHashCode(global::System.Guid.NewGuid().ToString());
                return seed;
            }
        }

        /// <summary>
        /// Generates a System.Int32 using full range between Int32.MinValue and Int32.MaxValue
        /// </summary>
        private static int NextFullRangeInt32(Random rnd)
        {
            // NextBytes fills all 32 bits, so negative values and Int32.MinValue can occur.
            // Random.Next() never returns these.
            byte[] bytes = new byte[4];
            rnd.NextBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
