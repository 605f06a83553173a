using CalteRia.Leaderboards;
using System.Collections.Generic;

namespace CalteRia.UGC
{
    /// <summary>A piece of content made by a player (a replay, a level): its files and where they were put.</summary>
    public class UGCItem
    {
        public enum Visibility
        {
            Public,
            FriendsOnly,
            Private
        }

        /// <summary>One file of an item.</summary>
        public class UGCFileInfo
        {
            public UGCFileInfo(string filename, byte[] file)
            {
                Filename = filename;
                File = file;
            }

            public string Filename { get; }
            public byte[] File { get; }
        }

        public int ID { get; set; }
        public string Title { get; set; } = "";
        public List<string> Tags { get; set; } = new List<string>();
        public List<UGCFileInfo> Files { get; set; } = new List<UGCFileInfo>();

        /// <summary>The folder the item's files were written to; empty while they are only in memory.</summary>
        public string InstallPath { get; set; } = "";
    }

    /// <summary>Finds the items of the UGC service: the player's own ones, or others at random.</summary>
    public class UGCManager
    {
        public enum FetchType
        {
            Personal,
            Random
        }

        private static UGCManager _singleton;
        public static UGCManager Singleton => _singleton ?? (_singleton = new UGCManager());

        /// <summary>The account on the UGC service, once registered.</summary>
        public int EnvID { get; set; }
        public int UserID { get; set; }

        /// <summary>The items found by the last fetch of each kind.</summary>
        public Dictionary<FetchType, List<UGCItem>> Items { get; } = new Dictionary<FetchType, List<UGCItem>>();

        /// <summary>The player's own items being downloaded, each for the board it was fetched for.</summary>
        private readonly List<(UGCWebAPI.DownloadRequest Request, UGCItem Item, LeaderboardBase Board)> _downloads = new List<(UGCWebAPI.DownloadRequest, UGCItem, LeaderboardBase)>();

        /// <summary>The first fetch registers the player on the service, and keeps its ids, before it fetches.</summary>
        public void FetchUGC(List<string> requiredTags, FetchType type)
        {
            if (UserID == 0)
            {
                UGCWebAPI.Singleton.RegisterUserAsync(UGCWebAPI.Singleton.GetPlatformAccountKey(), registered =>
                {
                    EnvID = registered?.EnvID ?? 0;
                    UserID = registered?.UserID ?? 0;
                    if (UserID != 0)
                        FetchUGC(requiredTags, type);
                });
                return;
            }
            if (type == FetchType.Personal)
                UGCWebAPI.Singleton.FetchItemsByUserAsync(EnvID, UserID, requiredTags, result => OnFetched(type, requiredTags, result));
            else
                UGCWebAPI.Singleton.FetchItemsRandomAsync(EnvID, requiredTags, result => OnFetched(type, requiredTags, result));
        }

        private void OnFetched(FetchType type, List<string> requiredTags, UGCWebAPI.FetchItemsResult result)
        {
            var items = new List<UGCItem>();
            LeaderboardBase board = type == FetchType.Personal ? LeaderboardManagerBase.Singleton?.Leaderboards.Find(b => requiredTags.Contains(b.Name)) : null;
            foreach (UGCWebAPI.FetchItemsResultItem found in result?.Items ?? new UGCWebAPI.FetchItemsResultItem[0])
            {
                var item = new UGCItem { ID = found.ID, Title = found.Title, Tags = new List<string>(found.Tags ?? new string[0]) };
                items.Add(item);
                if (board != null)
                    _downloads.Add((UGCWebAPI.Singleton.DownloadItem(found), item, board));
            }
            lock (Items)
                Items[type] = items;
        }

        /// <summary>Gives each downloaded item its files, and its board the item as the player's own.</summary>
        public void Tick()
        {
            for (int i = _downloads.Count - 1; i >= 0; i--)
            {
                var (request, item, board) = _downloads[i];
                if (!request.Finished)
                    continue;
                _downloads.RemoveAt(i);
                if (!request.Failed)
                {
                    item.Files = request.Files;
                    board.PersonalUGCItem = item;
                }
            }
        }
    }
}
