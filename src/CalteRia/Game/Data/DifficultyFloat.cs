using System;
using CalteRia.Game.Data;
using Syriren.System.Data;

namespace CalteRia.Game.Data
{
    /// <summary>
    /// Struct that can store a float changing over the course of difficulty.
    /// </summary>
    [Serializable]
    public struct DifficultyFloat
    {
        /// <summary>
        /// The float if the difficulty is <see cref="Difficulty.Easy"/>
        /// </summary>
        public float Easy;
        /// <summary>
        /// The float if the difficulty is <see cref="Difficulty.Normal"/>
        /// </summary>
        public float Normal;
        /// <summary>
        /// The float if the difficulty is <see cref="Difficulty.Hard"/>
        /// </summary>
        public float Hard;

        /// <summary>
        /// Creates a difficulty float.
        /// </summary>
        /// <param name="easy"><inheritdoc cref="Easy"/></param>
        /// <param name="normal"><inheritdoc cref="Normal"/></param>
        /// <param name="hard"><inheritdoc cref="Hard"/></param>
        public DifficultyFloat(float easy, float normal, float hard)
        {
            // The values are independent; nothing requires Easy <= Normal <= Hard.
            Easy = easy;
            Normal = normal;
            Hard = hard;
        }
        /// <summary>
        /// Gets the float associated with the difficulty. If the difficulty is none, a 0 value will be returned.
        /// </summary>
        /// <param name="difficulty">The difficulty to get.</param>
        /// <returns>The float value, or 0, if not difficulty applied.</returns>
        public float Get(Difficulty difficulty)
        {
            // Any value other than Easy, Normal or Hard, including an undefined cast, falls to
            // default and yields 0.
            switch (difficulty)
            {
                case Difficulty.Easy: return Easy;
                case Difficulty.Normal: return Normal;
                case Difficulty.Hard: return Hard;
                default: return 0;
            }
        }
    }
}
