/*
 * Loads asset packs through the content manager, keeps them by path, and keeps an ordered list of
 * enabled packs. Each enabled pack carries flags saying whether it replaces content, sound or
 * voice. Lookups walk the enabled list in order and return the first match, so packs enabled
 * earlier take priority. Adding or removing an enabled pack sets ShouldReload, and CompleteReload
 * then has the audio manager reload its extra SFX packs once. Create must run before Singleton is
 * used, and the loading, enabling and reload methods do nothing while the static Enabled flag is
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Helper;

namespace CalteRia.AssetPacks
{
    public class AssetPackManager
    {
        const string ASSET_PACK_PATH = "AssetPacks";

        /// <summary>
        /// Pairs a loaded pack with its accumulated enable flags.
        /// </summary>
        public class EnabledPack
        {
            public AssetPack Pack;
            public AssetPackEnableFlags Flags;

            public EnabledPack(AssetPack pack, AssetPackEnableFlags flags)
            {
                Pack = pack;
                Flags = flags;
            }
        }

        private static AssetPackManager _singleton;

        /// <summary>
        /// Keyed by the path given to LoadPack; loading the same path again replaces the entry.
        /// </summary>
        public Dictionary<string, AssetPack> PacksLoadedByPath { get; set; } = new Dictionary<string, AssetPack>();
        public List<EnabledPack> EnabledPacks { get; set; } = new List<EnabledPack>();
        public static AssetPackManager Singleton => _singleton;
        public static bool Enabled { get; set; }
        public bool ShouldReload { get; set; }

        public static void Create()
        {
            _singleton = new AssetPackManager();
        }

        public void LoadPacksFromDefaultFolder(bool loadUnlisted = false)
        {
            if (!Enabled)
            {
                return;
            }

            string path = ContextManager.Singleton.GlobalContentManager.GetFilePath(ASSET_PACK_PATH);
            // The loadUnlisted argument is passed on.
            LoadPacksFromFolder(path, loadUnlisted);
        }

        public void LoadPacksFromFolder(string path, bool loadUnlisted = false)
        {
            if (!Enabled)
            {
                return;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(path);

            if (dirInfo.Exists)
            {
                // Only files directly in the folder are loaded, not subfolders. Each path loses
                // its extension and becomes relative to the content manager before going to
                // LoadPack.
                FileInfo[] files = dirInfo.GetFiles();

                foreach (FileInfo fileInfo in files)
                {
                    string assetPackPath = PathManager.RemoveFileExtension(fileInfo.FullName);
                    assetPackPath = PathManager.GetContentManagerRelativePath(assetPackPath);
                    LoadPack(assetPackPath, loadUnlisted);
                }
            }
        }

        public void LoadPacks(List<string> paths, bool loadUnlisted = false)
        {
            if (!Enabled)
            {
                return;
            }

            foreach (string path in paths)
            {
                LoadPack(path, loadUnlisted);
            }
        }

        public AssetPack LoadPack(string path, bool loadUnlisted = false)
        {
            if (!Enabled)
            {
                return null;
            }

            var pack = ContextManager.Singleton.LoadContent<AssetPack>(path, true, false);

            // Unlisted packs load only when asked for. Callers pass loadUnlisted through,
            // so unlisted packs are skipped unless it is true.
            if (pack.IsUnlisted == true && loadUnlisted == false)
            {
                return null;
            }

            // SourcePath must be set before Init, because Init combines it with the SFX prefix.
            pack.SourcePath = path;

            pack.Init();

            PacksLoadedByPath[path] = pack;

            return pack;
        }

        public AssetPack FindPack(string path)
        {
            AssetPack assetPack;
            if (PacksLoadedByPath.TryGetValue(path, out assetPack))
            {
                return assetPack;
            }
            return null;
        }

        /// <summary>
        /// Returns the position in EnabledPacks, which is also the lookup priority, or -1 when the
        /// pack is not enabled.
        /// </summary>
        public int IndexOfEnabledPack(AssetPack pack)
        {
            var list = EnabledPacks;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Pack == pack)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool IsPackEnabled(AssetPack pack)
        {
            foreach (var item in EnabledPacks)
            {
                if (item.Pack == pack)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enabling a pack that is already enabled ORs in the new flags and keeps its position,
        /// without setting ShouldReload. For example, a pack enabled for Content and then for Sound
        /// ends with both flags. A new pack goes to the end of the list, which is the lowest
        /// priority.
        /// </summary>
        public void EnablePack(AssetPack pack, AssetPackEnableFlags flags)
        {
            if (!Enabled || pack == null)
                return;

            foreach (var item in EnabledPacks)
            {
                if (item.Pack == pack)
                {
                    item.Flags |= flags;
                    return;
                }
            }
            EnabledPacks.Add(new EnabledPack(pack, flags));
            ShouldReload = true;
        }

        public void DisablePack(AssetPack pack)
        {
            if (!Enabled || pack == null)
                return;

            int index = IndexOfEnabledPack(pack);
            if (index >= 0)
            {
                EnabledPacks.RemoveAt(index);
                ShouldReload = true;
            }
        }

        /// <summary>
        /// Call after a batch of enable and disable changes; the audio reload then runs at most
        /// once for the whole batch.
        /// </summary>
        public void CompleteReload()
        {
            if (!Enabled)
                return;

            if (ShouldReload)
            {
                AudioManagerBase.Singleton.ReloadExtraSFXPacks();
                ShouldReload = false;
            }
        }

        /// <summary>
        /// Walks backwards because DisablePack removes entries from EnabledPacks during the loop.
        /// </summary>
        public void DisableActiveLanguagePacks()
        {
            for (int i = EnabledPacks.Count - 1; i >= 0; i--)
            {
                var pack = EnabledPacks[i].Pack;
                if (!pack.Language.IsEmpty || !pack.Language2.IsEmpty)
                {
                    DisablePack(pack);
                }
            }
        }

        /// <summary>
        /// Searches every loaded pack, enabled or not. Because &amp;&amp; binds tighter than ||,
        /// either language slot may match. Dictionary order, which is not defined, decides the
        /// winner when several packs match.
        /// </summary>
        public AssetPack FindPackByLanguage(string languageCodeName)
        {
            foreach (var p in PacksLoadedByPath)
            {
                var pack = p.Value;
                if (!pack.Language.IsEmpty && (pack.Language.ID == languageCodeName) ||
                    !pack.Language2.IsEmpty && (pack.Language2.ID == languageCodeName))
                {
                    return pack;
                }
            }

            return null;
        }

        public bool TryGetReplacedContentPath(string originalPath, out string replacementPath)
        {
            foreach (var pack in EnabledPacks)
            {
                // Packs without the Content flag are skipped.
                if ((pack.Flags & AssetPackEnableFlags.Content) != AssetPackEnableFlags.None)
                {
                    if (pack.Pack.TryGetReplacedContentPath(originalPath, out replacementPath))
                    {
                        return true;
                    }
                }
            }

            replacementPath = null;
            return false;
        }

        public bool TryGetReplacedSFXPath(string originalPath, out string replacementPath)
        {
            // Paths starting with "VO\" count as voice and need the Voice flag; all others need
            // the Sound flag. For example, a pack enabled only for Sound is skipped for
            // "VO\line01" but consulted for "Hit".
            bool isVO = originalPath.StartsWith(@"VO\");

            foreach (var pack in EnabledPacks)
            {
                if ((pack.Flags & AssetPackEnableFlags.Voice) == AssetPackEnableFlags.None && isVO)
                    continue;

                if ((pack.Flags & AssetPackEnableFlags.Sound) == AssetPackEnableFlags.None && !isVO)
                    continue;

                if (pack.Pack.TryGetReplacedSFXPath(originalPath, out replacementPath))
                {
                    return true;
                }
            }

            replacementPath = null;
            return false;
        }
    }
}
