/*
 * Holds one lobby's listing data: member and slot counts, owner, platform, game type and a DLC
 * requirement flag, stamped with the time the object was created. Occupancy is derived from the
 * two counts, and the flag is handed to the DLC manager to find a required DLC that is missing.
 */
using System;
using Epic.OnlineServices.Lobby;
using CalteRia.Attributes;
using CalteRia.DLC;

namespace CalteRia.Networking
{
    public class LobbyInfo
    {
        public const int NO_DLC_REQUIREMENT = -1;

        public uint AvailableSlots { get; set; }
        public uint MaxMembers { get; set; }
        /// <summary>
        /// Example: MaxMembers 4 and AvailableSlots 1 give a PlayerCount of 3.
        /// </summary>
        public uint PlayerCount => MaxMembers - AvailableSlots;
        public Platforms Platform { get; set; }
        public string Name { get; set; } = "";
        public NetworkUserInfo Owner { get; set; }
        public DateTime FetchedTime { get; private set; } = DateTime.Now;
        public NetworkGameType GameType { get; set; } = NetworkGameType.Public;
        public int DLCRequirementsFlag { get; set; } = NO_DLC_REQUIREMENT;

        public int MissingDLCId()
        {
            return DLCManager.Singleton.GetFirstMissingDLCFromFlag(DLCRequirementsFlag);
        }

        public override string ToString()
        {
            string owner = "";
            if (Owner != null)
            {
                owner = Owner.DisplayName;
            }
            // With no owner the text starts with the dash, e.g. "-Room [3/4]".
            return $"{owner}-{Name} [{MaxMembers - AvailableSlots}/{MaxMembers}]";
        }

        public LobbyDetails Details { get; set; }
        public LobbyDetailsInfo Info { get; set; }
    }
}
