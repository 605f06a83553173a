using System;

namespace CalteRia.Helper
{
    /// <summary>
    /// The MT19937 Mersenne Twister generator behind System.Random's interface, so that a seed
    /// gives the same sequence on every platform and runtime (game recordings and network pools
    /// replay from seeds).
    /// </summary>
    public class MersenneTwister : Random
    {
        const int N = 624;
        const int M = 397;
        const uint MATRIX_A = 0x9908b0dfU;
        const uint UPPER_MASK = 0x80000000U;
        const uint LOWER_MASK = 0x7fffffffU;

        readonly uint[] _mt = new uint[N];
        int _mti;

        public MersenneTwister() : this(Environment.TickCount)
        {
        }

        public MersenneTwister(int seed)
        {
            _mt[0] = (uint)seed;
            for (_mti = 1; _mti < N; _mti++)
            {
                _mt[_mti] = 1812433253U * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti;
            }
        }

        /// <summary>The next 32-bit output of the generator.</summary>
        public uint NextUInt32()
        {
            if (_mti >= N)
            {
                int kk;
                uint y;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
                    _mt[kk] = _mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
                }
                for (; kk < N - 1; kk++)
                {
                    y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
                    _mt[kk] = _mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
                }
                y = (_mt[N - 1] & UPPER_MASK) | (_mt[0] & LOWER_MASK);
                _mt[N - 1] = _mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
                _mti = 0;
            }

            uint result = _mt[_mti++];
            result ^= result >> 11;
            result ^= (result << 7) & 0x9d2c5680U;
            result ^= (result << 15) & 0xefc60000U;
            result ^= result >> 18;
            return result;
        }

        /// <summary>A non-negative value below int.MaxValue.</summary>
        public override int Next()
        {
            int value = (int)(NextUInt32() >> 1);
            return value == int.MaxValue ? Next() : value;
        }

        /// <summary>A value in [0, maxValue).</summary>
        public override int Next(int maxValue)
        {
            if (maxValue < 0)
                throw new ArgumentOutOfRangeException(nameof(maxValue));
            return (int)(NextDouble() * maxValue);
        }

        /// <summary>A value in [minValue, maxValue); minValue when the two are equal.</summary>
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new ArgumentOutOfRangeException(nameof(minValue));
            return (int)(minValue + (long)(NextDouble() * ((long)maxValue - minValue)));
        }

        /// <summary>A value in [0, 1) with 53 random bits.</summary>
        public override double NextDouble()
        {
            ulong a = NextUInt32() >> 5;
            ulong b = NextUInt32() >> 6;
            return (a * 67108864.0 + b) * (1.0 / 9007199254740992.0);
        }

        protected override double Sample()
        {
            return NextDouble();
        }

        public override void NextBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = (byte)NextUInt32();
        }
    }
}
