using CalteRia.Game.Data;
using Syriren.System.Data;
using System;

namespace CalteRia.Game.Data
{
    /// <summary>
    /// Struct that can store an int changing over the course of difficulty.
    /// </summary>
    [Serializable]
    public struct DifficultyInt
    {
        /// <summary>
        /// The int if the difficulty is <see cref="Difficulty.Easy"/>
        /// </summary>
        public int Easy;
        /// <summary>
        /// The int if the difficulty is <see cref="Difficulty.Normal"/>
        /// </summary>
        public int Normal;
        /// <summary>
        /// The int if the difficulty is <see cref="Difficulty.Hard"/>
        /// </summary>
        public int Hard;
        /// <summary>
        /// Creates a difficulty int.
        /// </summary>
        /// <param name="easy"><inheritdoc cref="Easy"/></param>
        /// <param name="normal"><inheritdoc cref="Normal"/></param>
        /// <param name="hard"><inheritdoc cref="Hard"/></param>
        public DifficultyInt(int easy, int normal, int hard)
        {
            // The three values are independent; no ordering between them is enforced.
            Easy = easy;
            Normal = normal;
            Hard = hard;
        }
        /// <summary>
        /// Gets the int associated with the difficulty. If the difficulty is none, a 0 value will be returned.
        /// </summary>
        /// <param name="difficulty">The difficulty to get.</param>
        /// <returns>The int value, or 0, if not difficulty applied.</returns>
        public int Get(Difficulty difficulty)
        {
            // Unlisted or undefined Difficulty values fall to default and give 0 rather than
            // throwing.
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
