/*
 * Turns a game-side leaderboard name into the identifier Play Services expects, using a fixed
 * static table that is filled once during static initialisation and only read afterwards. Lookups
 * miss quietly: an unknown name is written to the console and comes back as an empty string rather
 * than an exception, so callers must be ready for an empty result.
 */
using System.Collections.Generic;
using System;

namespace CalteRia.Leaderboards
{

    public class GPGSLeaderboard
    {
        // Map each Syriren leaderboard key to the corresponding
        // Android leaderboard ID used by Play Services.
        // IDs must match Google Play Console.
        private static readonly Dictionary<string, string> leaderboardToAndroidLeaderboardKey =
            new Dictionary<string, string>()
            {
                // Arcade – 1 Player
                { "Arcade_1P_All_Leaderboard",      "YOUR_LEADERBOARD_ID_ARCADE_1P_ALL" },
                { "Arcade_1P_Easy_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_1P_EASY" },
                { "Arcade_1P_Normal_Leaderboard",   "YOUR_LEADERBOARD_ID_ARCADE_1P_NORMAL" },
                { "Arcade_1P_Hard_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_1P_HARD" },

                // Arcade – 2+ Players
                { "Arcade_2PPlus_All_Leaderboard",      "YOUR_LEADERBOARD_ID_ARCADE_2PPLUS_ALL" },
                { "Arcade_2PPlus_Easy_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_2PPLUS_EASY" },
                { "Arcade_2PPlus_Normal_Leaderboard",   "YOUR_LEADERBOARD_ID_ARCADE_2PPLUS_NORMAL" },
                { "Arcade_2PPlus_Hard_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_2PPLUS_HARD" },

                // Arcade – 4 Players
                { "Arcade_4PPlus_All_Leaderboard",      "YOUR_LEADERBOARD_ID_ARCADE_4PPLUS_ALL" },
                { "Arcade_4PPlus_Easy_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_4PPLUS_EASY" },
                { "Arcade_4PPlus_Normal_Leaderboard",   "YOUR_LEADERBOARD_ID_ARCADE_4PPLUS_NORMAL" },
                { "Arcade_4PPlus_Hard_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_4PPLUS_HARD" },

                // Arcade – All Player Counts
                { "Arcade_All_All_Leaderboard",     "YOUR_LEADERBOARD_ID_ARCADE_ALL_ALL" },
                { "Arcade_All_Easy_Leaderboard",    "YOUR_LEADERBOARD_ID_ARCADE_ALL_EASY" },
                { "Arcade_All_Normal_Leaderboard",  "YOUR_LEADERBOARD_ID_ARCADE_ALL_NORMAL" },
                { "Arcade_All_Hard_Leaderboard",    "YOUR_LEADERBOARD_ID_ARCADE_ALL_HARD" },

                // Survival Mode
                { "Survival_1P_Leaderboard",    "YOUR_LEADERBOARD_ID_SURVIVAL_1P" },
                { "Survival_2PPlus_Leaderboard","YOUR_LEADERBOARD_ID_SURVIVAL_2PPLUS" },
                { "Survival_4PPlus_Leaderboard","YOUR_LEADERBOARD_ID_SURVIVAL_4PPLUS" },
                { "Survival_All_Leaderboard",   "YOUR_LEADERBOARD_ID_SURVIVAL_ALL" },
            };

        /// <summary>
        /// Keys must match exactly, including the "_Leaderboard" suffix and letter case, because
        /// the dictionary uses its default case-sensitive comparer; "Arcade_1P_All" without the
        /// suffix misses. A null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static String GetAndroidLeaderboardID(String leaderboardName)
        {
            if (!leaderboardToAndroidLeaderboardKey.TryGetValue(leaderboardName, out var androidLeaderboardName))
            {
                Console.WriteLine($"No Android leaderboard for {leaderboardName}");
                // The empty string is the only sign of a miss; Leaderboard passes the result on to
                // its fetch and post calls without checking it.
                return string.Empty;
            }

            return androidLeaderboardName;
        }
    }
}
