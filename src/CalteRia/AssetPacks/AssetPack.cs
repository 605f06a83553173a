/*
 * A serializable list of original-to-replacement path pairs forming one asset pack, with editor
 * properties that raise change notifications. Init builds two case-insensitive lookup caches from
 * Items: one for every content path, and one for sound-effect paths with the SFX folder prefix
 * removed. The TryGet methods only read these caches, so Init must run after Items and SourcePath
 * are set, as AssetPackManager.LoadPack does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia.Attributes;
using CalteRia.Data;
using CalteRia.Localisation;

namespace CalteRia.AssetPacks
{
    [SyrirenSerializable]
    public class AssetPack : EditorList<AssetPackItem>
    {
        const string SFX_PATH_PREFIX = @"Audio\SFX\";

        /// <summary>
        /// Lookups ignore case under the invariant culture, so "Audio\SFX\Hit" and "audio\sfx\hit"
        /// reach the same entry.
        /// </summary>
        Dictionary<string, string> _contentPathCache = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        Dictionary<string, string> _sfxPathCache = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// A non-empty Language or Language2 marks this pack as a language pack for
        /// AssetPackManager's language lookups and for DisableActiveLanguagePacks.
        /// </summary>
        private LanguageID _languageID = new LanguageID();
        private LanguageID _languageID2 = new LanguageID();
        private bool _isUnlisted;
        private List<AssetPackItem> _items;
        private string _sourcePath;

        [Browsable(false)]
        public override List<AssetPackItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                NotifyPropertyChanged(nameof(Items));
            }
        }

        [Browsable(false)]
        public string SourcePath
        {
            get => _sourcePath;
            set
            {
                _sourcePath = value;
                NotifyPropertyChanged(nameof(SourcePath));
            }
        }

        [Category("Properties")]
        public LanguageID Language
        {
            get => _languageID;
            set
            {
                _languageID = value;
                NotifyPropertyChanged(nameof(Language));
            }
        }

        [Category("Properties")]
        public LanguageID Language2
        {
            get => _languageID2;
            set
            {
                _languageID2 = value;
                NotifyPropertyChanged(nameof(Language2));
            }
        }

        [Category("Properties")]
        public bool IsUnlisted
        {
            get => _isUnlisted;
            set
            {
                _isUnlisted = value;
                NotifyPropertyChanged(nameof(IsUnlisted));
            }
        }

        public void Init()
        {
            PopulateReplacementCache();
        }

        void PopulateReplacementCache()
        {
            _contentPathCache.Clear();

            // This is the pack's own SFX folder, used to strip replacement paths that point inside
            // the pack.
            string sfxPath = System.IO.Path.Combine(SourcePath, SFX_PATH_PREFIX);

            foreach (AssetPackItem item in Items)
            {
                string originalPath = item.OriginalPath;
                string replacementPath = item.ReplacementPath;
                // A repeated OriginalPath overwrites the earlier entry, so the last item wins.
                _contentPathCache[originalPath] = replacementPath;

                // For example, original "Audio\SFX\Hit" with replacement "Audio\SFX\HitNew" stores
                // "Hit" -> "HitNew". A replacement under the pack's own SFX folder has that folder
                // removed instead, and any other replacement is stored unchanged.
                if (originalPath.StartsWith(SFX_PATH_PREFIX))
                {
                    string originalSfxPath = originalPath.Remove(0, SFX_PATH_PREFIX.Length);
                    string sfxReplacementPath = replacementPath;

                    if (replacementPath.StartsWith(SFX_PATH_PREFIX))
                    {
                        sfxReplacementPath = replacementPath.Remove(0, SFX_PATH_PREFIX.Length);
                    }
                    else if (replacementPath.StartsWith(sfxPath))
                    {
                        sfxReplacementPath = replacementPath.Remove(0, sfxPath.Length);
                    }
                    _sfxPathCache[originalSfxPath] = sfxReplacementPath;
                }
            }
        }

        public bool TryGetReplacedContentPath(string originalPath, out string replacementPath)
        {
            return _contentPathCache.TryGetValue(originalPath, out replacementPath);
        }

        public bool TryGetReplacedSFXPath(string originalPath, out string replacementPath)
        {
            return _sfxPathCache.TryGetValue(originalPath, out replacementPath);
        }
    }
}
