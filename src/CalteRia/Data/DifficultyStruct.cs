/*
 * Serializable pairs of per-difficulty values, one for ints and one for floats, each returning the
 * value that matches a given Difficulty.
 */
using System;

namespace CalteRia.Data
{
    [Serializable]
    public struct DifficultyInt
    {
        public int Easy;
        public int Normal;
        public int Hard;
        /// <summary>
        /// Fields are public and mutable, so a default instance holds 0 for all three levels until
        /// assigned.
        /// </summary>
        public DifficultyInt(int easy, int normal, int hard)
        {
            this.Easy = easy;
            this.Normal = normal;
            this.Hard = hard;
        }
        public int Get(Difficulty difficulty)
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    return Easy;
                case Difficulty.Normal:
                    return Normal;
                case Difficulty.Hard:
                    return Hard;
                // Any Difficulty outside Easy, Normal and Hard, such as a number cast to the enum,
                // returns 0 rather than throwing.
                default:
                    return 0;
            }
        }
    }

    [Serializable]
    public struct DifficultyFloat
    {
        public float Easy;
        public float Normal;
        public float Hard;
        public DifficultyFloat(float easy, float normal, float hard)
        {
            this.Easy = easy;
            this.Normal = normal;
            this.Hard = hard;
        }
        public float Get(Difficulty difficulty)
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    return Easy;
                case Difficulty.Normal:
                    return Normal;
                case Difficulty.Hard:
                    return Hard;
                // As in DifficultyInt, an unmatched Difficulty yields 0f.
                default:
                    return 0;
            }
        }
    }
}
