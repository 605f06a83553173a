/*
 * Tests the platform services against the Steamworks API: leaderboards, DLC ownership, in-app
 * purchases, user content and rich presence. The user-content tests also run a small HTTP server
 * on the loopback address that answers the UGC web API. Most work completes through callbacks, so
 * the tests pump manager ticks, SteamAPI.RunCallbacks or frames before asserting. The class is in
 * the "Device" collection, so xUnit does not run it alongside the other tests in that collection
 * that use the same singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.DLC;
using CalteRia.IAP;
using CalteRia.Input;
using CalteRia.Leaderboards;
using CalteRia.Networking;
using CalteRia.Player;
using CalteRia.Save;
using CalteRia.UGC;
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
        public void Leaderboard_KeepsThePlayersBestScore_DownloadsItWithItsRank_AndItsReplay()
        {
            MenuTests.Setup();
            var manager = new LeaderboardManager();
            manager.Init();
            // A fresh board name per run keeps scores from earlier runs out of the results.
            // Descending sort means higher scores rank first.
            var board = new Leaderboard(new LocID("lbTest"), "Test" + Guid.NewGuid().ToString("N"), LeaderboardBase.SortMode.Descending, LeaderboardBase.DisplayType.Numeric);
            int id = manager.Add(board);
            // Four rounds of manager ticks and Steam callbacks give asynchronous find, upload and
            // download requests time to complete.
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

            // 50 is posted and then 30. A descending board keeps the better 50, so the only row is
            // rank 1 with value 50.
            board.PostScore(50);
            Frames();
            board.PostScore(30);
            Frames();
            manager.Refresh(id);
            Frames();
            var scores = board.HighScores[(int)manager.CurrentFilter];
            Assert.Equal(new[] { (1, 50) }, scores.Select(s => (s.rank, s.value)));

            // 80 beats 50 and replaces it as the player's row.
            board.PostScore(80);
            Frames();
            manager.Refresh(id);
            Frames();
            Assert.Equal(new[] { (1, 80) }, board.HighScores[(int)manager.CurrentFilter].Select(s => (s.rank, s.value)));

            // A better score with its replay: the file is shared and attached, and downloads again.
            byte[] replay = System.Text.Encoding.ASCII.GetBytes("replay frames");
            // Posting with a file uploads and attaches the replay. UGCStateFlag then reports
            // ResultOK once the frames have run.
            Assert.True(board.PostScoreUGCFile(95, "replay.dat", replay));
            Frames();
            Assert.Equal(LeaderboardBase.UGCStates.ResultOK, board.UGCStateFlag);
            manager.Refresh(id);
            Frames();
            // Row 0 is the player's own entry, the only one on the board, and its attached file is
            // downloaded to the path given by GetUGCFileName.
            board.Selection = 0;
            Assert.True(board.DownloadUGCFile());
            Frames();
            Assert.Equal(LeaderboardBase.UGCStates.ResultOK, board.UGCStateFlag);
            Assert.Equal(replay, System.IO.File.ReadAllBytes(board.GetUGCFileName()));
        }

        [Fact]
        public void Dlc_StaysLockedUntilOwned_AndALobbyNeedingALockedOneIsRefused()
        {
            MenuTests.Setup();
            var dlcs = new GameDLCManager();
            dlcs.Init();
            dlcs.Reset();
            // DLCs are indexed in the order they are added: 480001 is index 0 and 480002 is index
            // 1. Only index 1 is then granted.
            dlcs.Add(480001);
            dlcs.Add(480002);
            SteamApps.GrantOwnershipForTest(new AppId_t(480002));
            dlcs.RefreshDLCState();

            Assert.False(dlcs.IsUnlocked(0));
            Assert.True(dlcs.IsUnlocked(1));
            // Bit i of the requirement flag stands for DLC index i. Flag 0b10 needs only the owned
            // DLC, so nothing is missing, while 0b11 reports index 0.
            Assert.Equal(DLCManager.NO_DLC, new LobbyInfo { DLCRequirementsFlag = 0b10 }.MissingDLCId());
            Assert.Equal(0, dlcs.GetFirstMissingDLCFromFlag(0b11));

            var network = NetworkManagerBase.Singleton;
            // The lobby requires the locked DLC 0, so the join is refused. The DLC screen takes
            // focus and the session never reaches JoiningGame or connects.
            network.JoinGame(new LobbyInfo { DLCRequirementsFlag = 0b01, Info = new LobbyDetailsInfo { LobbyId = "lobby-with-dlc" } });
            Assert.True(dlcs.HasFocus);
            Assert.NotEqual(NetworkSessionState.JoiningGame, network.CurrentState);
            Assert.False(network.IsConnected);
            // Hides the DLC screen so that focus does not carry into later tests.
            dlcs.Hide();
        }

        [Fact]
        public void Purchase_GoesToTheStore_AndStaysUnboughtUntilSteamSaysOwned()
        {
            MenuTests.Setup();
            var shop = InAppPurchaseManager.Singleton;
            shop.AddIAP("Soundtrack", IAPType.Entitlement, "480200");
            // AddIAP appends, so the new entry is the last index.
            int id = shop.iapPurchases.Count - 1;
            SaveSystemBase.Singleton.Tick();
            shop.Init();
            // Buying opens the store, but without ownership the item still reads as not bought
            // after a tick.
            shop.Buy(id);
            shop.Tick();
            Assert.False(shop.IsBought(id));

            SteamApps.GrantOwnershipForTest(new AppId_t(480200));
            // Init is called again after the grant so that the shop rereads ownership, and the
            // next tick reports the item as bought.
            shop.Init();
            shop.Tick();
            Assert.True(shop.IsBought(id));
        }

        /// <summary>The test's own user-content server on this machine: it registers the player, keeps what is uploaded, lists it and serves its files.</summary>
        sealed class UgcServer : IDisposable
        {
            /// <summary>
            /// Serves one request at a time: Answer handles a request and then waits for the next.
            /// </summary>
            readonly System.Net.HttpListener _listener = new System.Net.HttpListener();
            /// <summary>
            /// Item titles in creation order. An item's id is its position plus 1, shared by
            /// create_item and Add.
            /// </summary>
            readonly List<string> _titles = new List<string>();
            /// <summary>An item's file, by item id (the file that the uploads of an item hold).</summary>
            public readonly Dictionary<int, byte[]> Files = new Dictionary<int, byte[]>();
            /// <summary>
            /// Each request body in arrival order, which tests inspect. It also serves as the lock
            /// for the titles and files, since Answer runs on a thread-pool thread.
            /// </summary>
            public readonly List<string> Bodies = new List<string>();
            public string Url { get; }

            public UgcServer()
            {
                // Binding port 0 lets the OS pick a free port. The probe is stopped and the
                // HttpListener then takes that port.
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end with a slash.
                Url = $"http://127.0.0.1:{port}/api/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _listener.BeginGetContext(Answer, null);
            }

            void Answer(IAsyncResult ar)
            {
                System.Net.HttpListenerContext context;
                // EndGetContext throws once Dispose has closed the listener, and returning there
                // ends the request loop.
                try { context = _listener.EndGetContext(ar); } catch (Exception) { return; }
                string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                string answer;
                byte[] bytes = null;
                lock (Bodies)
                {
                    Bodies.Add(body);
                    // For /files/<id> the last URL segment is the item id. Those stored bytes are
                    // sent, and because bytes is no longer null the error text set below is never
                    // used.
                    if (context.Request.Url.AbsolutePath.Contains("/files/"))
                        bytes = Files[int.Parse(context.Request.Url.Segments.Last())];
                    // register_user always answers user 5, which the tests later look for in
                    // request bodies.
                    if (context.Request.Url.AbsolutePath.EndsWith("/register_user"))
                        answer = "{\"user_id\": 5, \"env_id\": 2, \"access_token\": \"t\"}";
                    else if (context.Request.Url.AbsolutePath.EndsWith("/create_item"))
                    {
                        // Pulls the multipart field named title: it skips header lines up to the
                        // blank line and captures the next line as the value.
                        _titles.Add(System.Text.RegularExpressions.Regex.Match(body, "name=\"?title\"?\\r\\n(?:.*\\r\\n)*?\\r\\n(.*)\\r\\n").Groups[1].Value);
                        // The new id is the list count, so the first created item is 1.
                        answer = "{\"item_id\": " + _titles.Count + "}";
                    }
                    else if (context.Request.Url.AbsolutePath.EndsWith("/fetch_items_by_user"))
                        answer = "{\"items\": [" + string.Join(",", _titles.Select((t, i) => "{\"id\": " + (i + 1) + ", \"title\": \"" + t + "\", \"description\": \"\", \"user_id\": 5, \"creation_time\": \"\", \"update_time\": \"\", \"tags\": [\"Ghost\"], \"uploads\": ["
                            + (Files.ContainsKey(i + 1) ? "{\"id\": 1, \"filename\": \"recording.dat\", \"upload_url\": \"" + Url + "files/" + (i + 1) + "\"}" : "") + "]}")) + "]}";
                    else
                        answer = "{\"error\": \"unknown\"}";
                }
                // Every non-file request is answered with the UTF-8 JSON text.
                bytes ??= System.Text.Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // Waits for the next request only after this one is answered.
                _listener.BeginGetContext(Answer, null);
            }

            /// <summary>An item of the player's, with its file.</summary>
            public void Add(string title, byte[] file)
            {
                // Uses the same lock as Answer. The file goes under the new count, which matches
                // create_item's numbering, so the first item added gets id 1.
                lock (Bodies)
                {
                    _titles.Add(title);
                    Files[_titles.Count] = file;
                }
            }

            /// <summary>
            /// Closing completes the pending wait, and Answer swallows the resulting exception.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        [Fact]
        public void Leaderboard_WithNoRowSelected_GetsThePlayersOwnReplay_FromTheUgcService()
        {
            using var server = new UgcServer();
            MenuTests.Setup();
            // Sends the UGC requests to the local server.
            EngineSettings.Singleton.UGCServerURL = server.Url;
            byte[] replay = System.Text.Encoding.ASCII.GetBytes("GHOSTDATA");
            // Stored as item 1 with a file, so the listing gives it an upload URL.
            server.Add("My run", replay);
            // GhostType matches the Ghost tag the server lists. Selection -1 leaves no row
            // selected, and the test expects the player's own item to be fetched from the UGC
            // service.
            var board = new Leaderboard(new LocID("lbTest" + Guid.NewGuid().ToString("N")), "Test", LeaderboardBase.SortMode.Descending, LeaderboardBase.DisplayType.Numeric) { GhostType = "Ghost", Selection = -1 };
            LeaderboardManagerBase.Singleton.Add(board);

            Assert.True(board.DownloadUGCFile());
            // Advances frames until the data arrives or 10 seconds pass.
            for (var until = DateTime.Now.AddSeconds(10); board.GetUGCFileData() == null && DateTime.Now < until; )
                ContextTests.Frames(1);

            Assert.Equal(replay, board.GetUGCFileData());
            // User id 5 comes from the register_user answer, and a later request carries it as
            // user_id=5.
            Assert.Equal(5, UGCManager.Singleton.UserID);
            Assert.Contains(server.Bodies, b => b.Contains("user_id=5"));
        }

        [Fact]
        public void Ugc_UploadsAnItem_ToTheServerOfTheSettings_AndListsItBack()
        {
            using var server = new UgcServer();
            MenuTests.Setup();
            EngineSettings.Singleton.UGCServerURL = server.Url;
            var api = UGCWebAPI.Singleton;
            int? created = null;
            UGCWebAPI.FetchItemsResult listed = null;

            // Create and fetch are both asynchronous, and the loop below calls Tick until the
            // listing arrives or 10 seconds pass.
            api.CreateItemAsync("token", "Best run", "", new List<UGCItem.UGCFileInfo> { new UGCItem.UGCFileInfo("recording.dat", System.Text.Encoding.ASCII.GetBytes("GHOSTDATA")) }, new List<string> { "Ghost" }, id => created = id);
            api.FetchItemsByUserAsync(0, 5, new List<string> { "Ghost" }, result => listed = result);
            var until = DateTime.Now.AddSeconds(10);
            while (listed == null && DateTime.Now < until)
            {
                api.Tick();
                System.Threading.Thread.Sleep(10);
            }

            // The assertions rely on the server seeing the create request first: Bodies[0] holds
            // the uploaded bytes and Bodies[1] is the fetch for user 5.
            Assert.Equal(1, created);
            Assert.Contains("GHOSTDATA", server.Bodies[0]);
            Assert.Equal(new[] { "Best run" }, listed.Items.Select(i => i.Title));
            Assert.Contains("user_id=5", server.Bodies[1]);
        }

        [Fact]
        public void RichPresence_ShowsItsStatusOnSteam_AndRefusesAnIdThatIsNotAPresenceString()
        {
            MenuTests.Setup();
            var presence = CalteRia.RichPrescence.RichPresenceManager.Singleton;
            presence.SetStatus(new LocID("rpInLevel"));
            // A presence LocID is shown in steam_display with a leading #.
            Assert.Equal("#rpInLevel", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "steam_display"));
            // mnuConfirm is not a presence string, so it is refused and the display stays
            // "#rpInLevel".
            presence.SetStatus(new LocID("mnuConfirm"));
            Assert.Equal("#rpInLevel", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "steam_display"));
        }
    }
}
