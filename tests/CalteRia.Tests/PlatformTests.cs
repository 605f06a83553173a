using System;
using System.Linq;
using CalteRia.Context;
using CalteRia.DLC;
using CalteRia.IAP;
using CalteRia.Input;
using CalteRia.Leaderboards;
using CalteRia.Networking;
using CalteRia.Player;
using CalteRia.Save;
using Epic.OnlineServices.Lobby;
using CalteRia.Localisation;
using Steamworks;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>Platform services through the Steam stand-in (its state is shared, as the other device-collection tests use it).</summary>
    [Collection("Device")]
    public class PlatformTests
    {
        [Fact]
        public void Leaderboard_KeepsThePlayersBestScore_AndDownloadsItWithItsRank()
        {
            SteamHelper.Init();
            var manager = new LeaderboardManager();
            manager.Init();
            var board = new Leaderboard(new LocID("lbTest"), "Test" + Guid.NewGuid().ToString("N"), LeaderboardBase.SortMode.Descending, LeaderboardBase.DisplayType.Numeric);
            int id = manager.Add(board);
            void Frames()
            {
                for (int i = 0; i < 4; i++)
                {
                    manager.Tick();
                    SteamAPI.RunCallbacks();
                }
            }
            Frames();
            Assert.True(board.Initialized);

            board.PostScore(50);
            Frames();
            board.PostScore(30);
            Frames();
            manager.Refresh(id);
            Frames();
            var scores = board.HighScores[(int)manager.CurrentFilter];
            Assert.Equal(new[] { (1, 50) }, scores.Select(s => (s.rank, s.value)));

            board.PostScore(80);
            Frames();
            manager.Refresh(id);
            Frames();
            Assert.Equal(new[] { (1, 80) }, board.HighScores[(int)manager.CurrentFilter].Select(s => (s.rank, s.value)));
        }

        [Fact]
        public void Dlc_StaysLockedUntilOwned_AndALobbyNeedingALockedOneIsRefused()
        {
            MenuTests.Setup();
            SteamHelper.Init();
            if (PlayerManager.Singleton.LocalHostPlayer == null)
                PlayerManager.Singleton.AddPlayer(SyrirenInputType.Keyboard, 0);
            var dlcs = new GameDLCManager();
            dlcs.Init();
            dlcs.Reset();
            dlcs.Add(480001);
            dlcs.Add(480002);
            SteamApps.GrantOwnershipForTest(new AppId_t(480002));
            dlcs.RefreshDLCState();

            Assert.False(dlcs.IsUnlocked(0));
            Assert.True(dlcs.IsUnlocked(1));
            Assert.Equal(DLCManager.NO_DLC, new LobbyInfo { DLCRequirementsFlag = 0b10 }.MissingDLCId());
            Assert.Equal(0, dlcs.GetFirstMissingDLCFromFlag(0b11));

            var network = NetworkManagerBase.Singleton;
            network.JoinGame(new LobbyInfo { DLCRequirementsFlag = 0b01, Info = new LobbyDetailsInfo { LobbyId = "lobby-with-dlc" } });
            Assert.True(dlcs.HasFocus);
            Assert.NotEqual(NetworkSessionState.JoiningGame, network.CurrentState);
            Assert.False(network.IsConnected);
            dlcs.Hide();
        }

        [Fact]
        public void Purchase_GoesToTheStore_AndStaysUnboughtUntilSteamSaysOwned()
        {
            MenuTests.Setup();
            SteamHelper.Init();
            var shop = InAppPurchaseManager.Singleton;
            shop.AddIAP("Soundtrack", IAPType.Entitlement, "480200");
            int id = shop.iapPurchases.Count - 1;
            ContextManager.ThreadedSaveSystem = false;
            SaveSystemBase.Singleton.Tick();
            shop.Init();
            shop.Buy(id);
            shop.Tick();
            Assert.False(shop.IsBought(id));

            SteamApps.GrantOwnershipForTest(new AppId_t(480200));
            shop.Init();
            shop.Tick();
            Assert.True(shop.IsBought(id));
        }
    }
}
