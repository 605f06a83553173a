using System;
using CalteRia.Game.Data;
using CalteRia.System;
using Syriren.System.Utilities;

namespace CalteRia.Game.Data
{
    /// <summary>
    /// Struct that can store an identical number of floats based on how many players there are. Used to make the game feel more fair in multiplayer.
    /// </summary>
    [Serializable]
    public struct MultiplayerFloat
    {
        /// <summary>
        /// The number of players per array.
        /// </summary>
        public const int MultiplayerMaxPlayers = 6;
        /// <summary>
        /// The values, stored so that each index cooresponds to the number of players.
        /// </summary>
        public float[] Values;

        /// <summary>
        /// Creates a multiplayer float.
        /// </summary>
        /// <param name="values">The values to be used. The length must be exactly <see cref="MultiplayerMaxPlayers"/>, otherwise all values are 0.</param>
        public MultiplayerFloat(float[] values)
        {
            // Starts as six zeros, so if Fail.Throw returns after a wrong-length array, every
            // lookup yields 0.
            Values = new float[6];
            if (values.Length == 6)
            {
                // The caller's array is kept by reference, not copied; changes made to it later
                // are visible here.
                Values = values;
            }
            else Fail.Throw("Wrong size for values.");
        }
        /// <summary>
        /// Gets the number of floats to be used based on <see cref="PlayerManager.GetPlayerCount"/>.
        /// </summary>
        /// <remarks>If there are more than <see cref="MultiplayerMaxPlayers"/> players on the screen, then 0 is returned.</remarks>
        /// <returns>The value for the current number of players.</returns>
        public float Get()
        {
            // Zero players is treated as one, so the single-player value applies. Counts above six
            // give 0.
            return Get(Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));
        }
        /// <summary>
        /// Gets the number of floats to be used based on a specified number. 
        /// <para>If <paramref name="numPlayers"/> is outside of the range of [1 .. <see cref="MultiplayerMaxPlayers"/>],
        /// The return will be 0.</para>
        /// </summary>
        /// <param name="numPlayers">The number of players to get information of. Usually one should use <see cref="Get()"/></param>
        /// <returns>The value for the specified number of players.</returns>
        public float Get(int numPlayers)
        {
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
            {
                // Players minus one is the index: 2 players read Values[1].
                return Values[numPlayers - 1];
            }
            return 0.0f;
        }
        /// <summary>
        /// Creates another multiplayer float based on this multiplayer float and the new value for the float [<paramref name="numPlayers"/> - 1]
        /// </summary>
        /// <param name="numPlayers">The index of the new value. If outside range [1 ... <see cref="MultiplayerMaxPlayers"/>], <paramref name="value"/> will be ignored and the new
        /// multiplayer float will be the same has this one.</param>
        /// <param name="value">The value to use at the specified point on the array. Ignored if <paramref name="numPlayers"/> is outside of the range of [1 .. <see cref="MultiplayerMaxPlayers"/>]</param>
        /// <returns>A new multiplayer float with the a new [<paramref name="numPlayers"/> - 1] value.</returns>
        public MultiplayerFloat With(int numPlayers, float value)
        {
            // The clone keeps this instance unchanged. For example, With(3, 1.5f) on {1, 1, 1,
            // ...} returns {1, 1, 1.5, ...}.
            float[] newValues = (float[])Values.Clone();
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
            {
                newValues[numPlayers - 1] = value;
            }
            return new MultiplayerFloat(newValues);
        }
    }
}
