/*
 * Holds one lobby's summary for listing and joining: name, slot counts, game type, DLC requirement
 * flag, platform and owner, plus the Epic lobby details it was built from.
 */
using Epic.OnlineServices.Lobby;
using CalteRia.System.DLC;
using System;

namespace CalteRia.System.Networking {
    public class LobbyInfo {
        public const int NO_DLC_REQUIREMENT = -1;

        public String Name { get; set; } = "";

        public uint AvailableSlots { get; set; } = 0;
        public uint MaxMembers { get; set; } = 0;

        /// <summary>
        /// Derived rather than stored: MaxMembers 4 with AvailableSlots 1 gives 3. Both are
        /// unsigned, so AvailableSlots must not exceed MaxMembers.
        /// </summary>
        public uint PlayerCount { get { return MaxMembers - AvailableSlots; } }

        /// <summary>
        /// Set once at construction; nothing in this class changes it afterwards.
        /// </summary>
        public DateTime FetchedTime { get; private set; } = DateTime.Now;

        public NetworkGameType GameType { get; set; } = NetworkGameType.Public;

        public int DLCRequirementsFlag { get; set; } = NO_DLC_REQUIREMENT;

        /// <summary>
        /// Passes the flag to DLCManager, which picks the first missing DLC. With
        /// NO_DLC_REQUIREMENT the flag passed is -1.
        /// </summary>
        public int MissingDLCId() {
            return DLCManager.Singleton.GetFirstMissingDLCFromFlag(DLCRequirementsFlag);
        }

        public Platforms Platform { get; set; } = 0;

        public NetworkUserInfo Owner { get; set; } = null;

        public override string ToString() {
            string owner = "";
            if (Owner != null)
                owner = Owner.DisplayName;
            // Owner X, lobby Y, 4 members and 1 free slot gives "X-Y [3/4]". A null Owner leaves
            // the part before the dash empty.
            return string.Format("{0}-{1} [{2}/{3}]", owner, Name, MaxMembers - AvailableSlots, MaxMembers);
        }

        public LobbyDetails Details { get; set; }
        public LobbyDetailsInfo Info { get; set; }
    }
}
