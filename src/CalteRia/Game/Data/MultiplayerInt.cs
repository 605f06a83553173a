using System;
using CalteRia.Game.Data;
using CalteRia.System;
using Syriren.System.Utilities;

namespace CalteRia.Game.Data
{
    /// <summary>
    /// Struct that can store an identical number of ints based on how many players there are. Used to make the game feel more fair in multiplayer.
    /// </summary>
    [Serializable]
    public struct MultiplayerInt
    {
        /// <summary>
        /// The number of players per array.
        /// </summary>
        public const int MultiplayerMaxPlayers = 6;
        /// <summary>
        /// The values, stored so that each index cooresponds to the number of players.
        /// </summary>
        public int[] Values;

        /// <summary>
        /// Creates a multiplayer int.
        /// </summary>
        /// <param name="values">The values to be used. The length must be exactly <see cref="MultiplayerMaxPlayers"/>, otherwise all values are 0.</param>
        public MultiplayerInt(int[] values)
        {
            // Starts as six zeros, so if Fail.Throw returns after a wrong-length array, every
            // lookup yields 0.
            Values = new int[6];
            if (values.Length == 6)
            {
                // The caller's array is kept by reference, not copied, so later edits to it show
                // through here.
                Values = values;
            }
            else Fail.Throw("Wrong size for values.");
        }
        /// <summary>
        /// Gets the number of ints to be used based on <see cref="PlayerManager.GetPlayerCount"/>.
        /// </summary>
        /// <remarks>If there are more than <see cref="MultiplayerMaxPlayers"/> players on the screen, then 0 is returned.</remarks>
        /// <returns>The value for the current number of players.</returns>
        public int Get()
        {
            // A count of zero is raised to 1, so an empty session reads the single-player value.
            // More than six players gives 0.
            return Get(Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));
        }
        /// <summary>
        /// Gets the number of ints to be used based on a specified number. 
        /// <para>If <paramref name="numPlayers"/> is outside of the range of [1 .. <see cref="MultiplayerMaxPlayers"/>],
        /// The return will be 0.</para>
        /// </summary>
        /// <param name="numPlayers">The number of players to get information of. Usually one should use <see cref="Get()"/></param>
        /// <returns>The value for the specified number of players.</returns>
        public int Get(int numPlayers)
        {
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
            {
                // The index is the player count minus one: 1 player reads Values[0] and 6 players
                // read Values[5].
                return Values[numPlayers - 1];
            }
            return 0;
        }
        /// <summary>
        /// Creates another multiplayer int based on this multiplayer int and the new value for the int [<paramref name="numPlayers"/> - 1]
        /// </summary>
        /// <param name="numPlayers">The index of the new value. If outside range [1 ... <see cref="MultiplayerMaxPlayers"/>], <paramref name="value"/> will be ignored and the new
        /// multiplayer int will be the same has this one.</param>
        /// <param name="value">The value to use at the specified point on the array. Ignored if <paramref name="numPlayers"/> is outside of the range of [1 .. <see cref="MultiplayerMaxPlayers"/>]</param>
        /// <returns>A new multiplayer int with the a new [<paramref name="numPlayers"/> - 1] value.</returns>
        public MultiplayerInt With(int numPlayers, int value)
        {
            // Clones first so this instance is untouched. For example, With(2, 50) on {10, 20,
            // ...} returns {10, 50, ...}.
            int[] newValues = (int[])Values.Clone();
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
            {
                newValues[numPlayers - 1] = value;
            }
            return new MultiplayerInt(newValues);
        }
    }
}
