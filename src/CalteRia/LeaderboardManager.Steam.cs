/*
 * Steam-backed leaderboard manager: the display name comes from the Steam persona while Steam is
 * initialized and running, otherwise from the base default. Tick starts Steam setup for
 * uninitialized leaderboards, spread across calls.
 */
using CalteRia.System;
using CalteRia.System.Leaderboards;
using System;

namespace CalteRia
{
    public class LeaderboardManager : LeaderboardManagerBase
    {
        /// <summary>
        /// The setter discards its value, so the name always follows DefaultUsername.
        /// </summary>
        public override string Username { get => DefaultUsername; set { } }
        public override string DefaultUsername
        {
            get
            {
                if (SteamHelper.Initialized == false || !Steamworks.SteamAPI.IsSteamRunning())
                    return base.DefaultUsername;

                return Steamworks.SteamFriends.GetPersonaName();
            }
        }

        /// <summary>
        /// Built only from local account, machine, OS version and processor count, so it repeats
        /// across runs on one machine.
        /// </summary>
        public override string UserUniqueID => Environment.UserName + Environment.MachineName + Environment.OSVersion + Environment.ProcessorCount;

        public override bool LeaderboardImplemented => true;

        public override void Tick()
        {
            base.Tick();
            // Without Steam, leaderboards simply stay uninitialized and are retried on later
            // ticks.
            if (SteamHelper.Initialized == false || !Steamworks.SteamAPI.IsSteamRunning()) return;

            foreach (Leaderboard i_leaderboard in Leaderboards)
                if (i_leaderboard.Initialized == false)
                {
                    i_leaderboard.InitSteam();
                    break; // 1 per tick
                }
        }

        public override int Add(LeaderboardBase i_newLeaderboard)
        {
            // Count is read before base.Add, so with 3 leaderboards present the returned ID is 3.
            int ID = Leaderboards.Count;
            base.Add(i_newLeaderboard);
            
            return ID;
        }
    }
}
