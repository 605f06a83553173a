using Microsoft.Xna.Framework.Input;
using NLog;
using Steamworks;
using CalteRia.Input;
using CalteRia.Networking;

namespace CalteRia
{
    /// <summary>The engine's use of the Steam client: start and stop, presence for joining, friends, invites, store and Steam Input names.</summary>
    public static class SteamHelper
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>Set once the Steam client answered Init; every Steam call is gated on it.</summary>
        public static bool Initialized { get; private set; }

        public static bool Init()
        {
            Initialized = SteamAPI.Init();
            _log.Info("Steam {0}", Initialized ? "initialised" : "not running");
            return Initialized;
        }

        public static void Shutdown()
        {
            if (Initialized)
                SteamAPI.Shutdown();
            Initialized = false;
        }

        public static void Tick()
        {
            if (Initialized)
                SteamAPI.RunCallbacks();
        }

        /// <summary>Tells Steam friends how to join the lobby (none when lobbyId is empty) and how full it is.</summary>
        public static void SetJoinInfo(NetworkGameType gameType, string lobbyId, int memberCount, int maxMembers)
        {
            if (!Initialized)
                return;
            bool joinable = !string.IsNullOrEmpty(lobbyId) && gameType != NetworkGameType.Private;
            SteamFriends.SetRichPresence("connect", joinable ? "+connect_lobby " + lobbyId : null);
            SteamFriends.SetRichPresence("steam_player_group", string.IsNullOrEmpty(lobbyId) ? null : lobbyId);
            SteamFriends.SetRichPresence("steam_player_group_size", string.IsNullOrEmpty(lobbyId) ? null : memberCount.ToString());
        }

        /// <summary>Puts the user's Steam friends in the network manager's friend list.</summary>
        public static void AddFriends()
        {
            if (!Initialized)
                return;
            var friends = NetworkManagerBase.Singleton.Friends;
            friends.RemoveAll(f => f is NetworkUserInfoSteam);
            int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < count; i++)
            {
                friends.Add(new NetworkUserInfoSteam(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate)));
            }
        }

        public static void ShowStoreApp(AppId_t appID)
        {
            if (Initialized)
                SteamFriends.ActivateGameOverlayToStore(appID, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }

        public static void InviteToGame(CSteamID friend)
        {
            if (Initialized)
                SteamFriends.InviteUserToGame(friend, SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "connect"));
        }

        /// <summary>The button pictures that fit a Steam Input controller.</summary>
        public static GamePadButtonType ToGamePadButton(ESteamInputType inputType)
        {
            switch (inputType)
            {
                case ESteamInputType.k_ESteamInputType_PS3Controller: return GamePadButtonType.PS3;
                case ESteamInputType.k_ESteamInputType_PS4Controller: return GamePadButtonType.PS4;
                case ESteamInputType.k_ESteamInputType_PS5Controller: return GamePadButtonType.PS5;
                case ESteamInputType.k_ESteamInputType_XBoxOneController: return GamePadButtonType.XBOXONE;
                case ESteamInputType.k_ESteamInputType_SwitchProController: return GamePadButtonType.SWITCH_PRO;
                case ESteamInputType.k_ESteamInputType_SwitchJoyConPair: return GamePadButtonType.SWITCH;
                case ESteamInputType.k_ESteamInputType_SwitchJoyConSingle: return GamePadButtonType.SWITCH_LJOYCON;
                default: return GamePadButtonType.XBOX;
            }
        }

        /// <summary>The engine button of a Steam Input origin; Count for an origin it has none for.</summary>
        public static SyrirenButton ToSyrirenButton(EInputActionOrigin origin, SteamInputButtonModifier modifier)
        {
            return SyrirenButton.Count;
        }
    }
}
