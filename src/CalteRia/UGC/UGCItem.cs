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

        public void FetchUGC(List<string> requiredTags, FetchType type)
        {
            if (type == FetchType.Personal)
                UGCWebAPI.Singleton.FetchItemsByUserAsync(EnvID, UserID, requiredTags, result => OnFetched(type, result));
            else
                UGCWebAPI.Singleton.FetchItemsRandomAsync(EnvID, requiredTags, result => OnFetched(type, result));
        }

        private void OnFetched(FetchType type, UGCWebAPI.FetchItemsResult result)
        {
            var items = new List<UGCItem>();
            foreach (UGCWebAPI.FetchItemsResultItem found in result?.Items ?? new UGCWebAPI.FetchItemsResultItem[0])
                items.Add(new UGCItem { ID = found.ID, Title = found.Title, Tags = new List<string>(found.Tags ?? new string[0]) });
            lock (Items)
                Items[type] = items;
        }
    }
}
