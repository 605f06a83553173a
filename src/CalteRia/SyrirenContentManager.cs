using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zlib;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NLog;
using CalteRia.BinaryContent;
using CalteRia.Serializer;

namespace CalteRia
{
    /// <summary>
    /// Loads the engine's content by asset name ("Menu\Project\Popup", with \ or /) from the
    /// content root, choosing the reader by the file found:
    ///   .zjson / .json   JSON with "$type" tags (.zjson is zlib-compressed),
    ///   .zpbn / .pbn     the binary format of BinaryContentManager (.zpbn is zlib-compressed),
    ///   .zxnb / .xnb     MonoGame content (.zxnb is zlib-compressed),
    ///   .png             a texture.
    /// In raw data mode the plain .json and .png files are read from RawDataPath first. Each
    /// asset is loaded once and kept until unloaded; several threads may load at once.
    /// </summary>
    public class SyrirenContentManager : ContentManager
    {
        static Logger _log = LogManager.GetCurrentClassLogger();

        static readonly string[] CompiledExtensions = { ".zjson", ".json", ".zpbn", ".pbn", ".zxnb", ".xnb", ".png" };
        static readonly string[] RawExtensions = { ".json", ".png" };

        /// <summary>Reads the editor's raw files (.json, .png) under RawDataPath before the compiled content.</summary>
        public static bool RawDataMode { get; set; }

        public static string RawDataPath { get; set; } = "";

        static readonly List<DLC.DLCPack> _dlcPacks = new List<DLC.DLCPack>();

        /// <summary>Makes the pack's files loadable (after the files on disk).</summary>
        public static void AddDLCPack(DLC.DLCPack pack)
        {
            lock (_dlcPacks)
                _dlcPacks.Add(pack);
        }

        public static void RemoveDLCPack(DLC.DLCPack pack)
        {
            lock (_dlcPacks)
                _dlcPacks.Remove(pack);
        }

        /// <summary>The file of a pack that holds the asset (path and data), or null.</summary>
        static KeyValuePair<string, byte[]>? FindInPacks(string name)
        {
            lock (_dlcPacks)
            {
                foreach (DLC.DLCPack pack in _dlcPacks)
                {
                    foreach (string extension in new[] { "" }.Concat(CompiledExtensions))
                    {
                        if (pack.Files.TryGetValue(name + extension, out byte[] data))
                            return new KeyValuePair<string, byte[]>(name + extension, data);
                    }
                }
            }
            return null;
        }

        readonly ConcurrentDictionary<string, Lazy<object>> _assets = new ConcurrentDictionary<string, Lazy<object>>();
        readonly ConcurrentDictionary<string, byte[]> _jsonCache = new ConcurrentDictionary<string, byte[]>();

        public SyrirenContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        static string NormalizeName(string assetName)
        {
            return assetName.Replace('\\', '/').Trim('/');
        }

        /// <summary>The path of a content file relative to the program, e.g. "Content/AssetPacks".</summary>
        public string GetFilePath(string relativePath)
        {
            return Path.Combine(RootDirectory, NormalizeName(relativePath));
        }

        /// <summary>
        /// True when the named file exists in its compiled form under the content root, or in raw
        /// data mode in its raw form; a missing file is logged when warnIfMissing is set.
        /// </summary>
        public static bool ShouldLoadFile(string path, string compiledExtension, string rawExtension, bool warnIfMissing)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            string name = NormalizeName(path);
            bool found = (RawDataMode && File.Exists(Path.Combine(RawDataPath, name + rawExtension)))
                || File.Exists(Path.Combine("Content", name + compiledExtension))
                || File.Exists(Path.Combine("Content", name + rawExtension));

            if (!found && warnIfMissing)
                _log.Warn("Content file '{0}' ({1} or {2}) not found", path, compiledExtension, rawExtension);
            return found;
        }

        /// <summary>The file that holds the asset, or null.</summary>
        string FindFile(string name)
        {
            if (RawDataMode && !string.IsNullOrEmpty(RawDataPath))
            {
                foreach (string extension in RawExtensions)
                {
                    string raw = Path.Combine(RawDataPath, name + extension);
                    if (File.Exists(raw))
                        return raw;
                }
            }

            string root = Path.Combine(RootDirectory, name);
            if (Path.HasExtension(name) && File.Exists(root))
                return root;

            return CompiledExtensions.Select(extension => root + extension).FirstOrDefault(File.Exists);
        }

        /// <summary>Assets are kept by name and type: one file may be loaded as several types (a texture and the reloadable texture built on it).</summary>
        static string Key(string name, Type type)
        {
            return name + "|" + type.FullName;
        }

        public bool IsAssetLoaded(string assetName)
        {
            string prefix = NormalizeName(assetName) + "|";
            return _assets.Any(asset => asset.Key.StartsWith(prefix, StringComparison.Ordinal) && asset.Value.IsValueCreated);
        }

        /// <summary>Loads the asset, or the one an enabled content pack puts in its place (packs name
        /// their paths with backslashes, as the code does).</summary>
        public override T Load<T>(string assetName)
        {
            if (AssetPacks.AssetPackManager.Singleton != null && AssetPacks.AssetPackManager.Singleton.TryGetReplacedContentPath(assetName.Replace('/', '\\'), out string replacement))
                assetName = replacement;
            string name = NormalizeName(assetName);
            string key = Key(name, typeof(T));
            Lazy<object> asset = _assets.GetOrAdd(key, _ => new Lazy<object>(() => ReadFile<T>(name)));
            try
            {
                return (T)asset.Value;
            }
            catch
            {
                _assets.TryRemove(key, out _);
                throw;
            }
        }

        /// <summary>Reads the asset again from its file, replacing the one kept.</summary>
        public void ForceReload(string assetName)
        {
            UnloadAsset(assetName);
        }

        public void UnloadAsset(string assetName)
        {
            string prefix = NormalizeName(assetName) + "|";
            foreach (string key in _assets.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToArray())
            {
                if (_assets.TryRemove(key, out Lazy<object> asset) && asset.IsValueCreated && asset.Value is IDisposable disposable)
                    disposable.Dispose();
            }
        }

        public override void Unload()
        {
            foreach (string key in _assets.Keys.ToArray())
                UnloadAsset(key.Substring(0, key.IndexOf('|')));
            base.Unload();
        }

        /// <summary>Reads every JSON file under the content root into memory, so later loads parse without disk access.</summary>
        public void CacheJsonFiles()
        {
            if (!Directory.Exists(RootDirectory))
                return;

            foreach (string file in Directory.EnumerateFiles(RootDirectory, "*.*", SearchOption.AllDirectories))
            {
                if (file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".zjson", StringComparison.OrdinalIgnoreCase))
                    _jsonCache[Path.GetFullPath(file)] = File.ReadAllBytes(file);
            }
        }

        object ReadFile<T>(string name)
        {
            string file = FindFile(name);
            if (file == null && FindInPacks(name) is KeyValuePair<string, byte[]> packed)
            {
                file = Path.GetFullPath(Path.Combine(RootDirectory, packed.Key));
                _jsonCache[file] = packed.Value;
            }
            if (file == null)
            {
                // An asset type that builds itself from its name (a texture that reloads) is made so.
                if (typeof(T).GetConstructor(new[] { typeof(string) }) != null)
                    return Activator.CreateInstance(typeof(T), name);
                throw new ContentLoadException($"Content '{name}' not found under '{RootDirectory}'");
            }

            string extension = Path.GetExtension(file).ToLowerInvariant();
            // A texture asked as a type built on a texture (a texture that reloads) is made from its name.
            if (extension == ".png" && !typeof(T).IsAssignableFrom(typeof(Texture2D)) && typeof(T).GetConstructor(new[] { typeof(string) }) != null)
                return Activator.CreateInstance(typeof(T), name);
            switch (extension)
            {
                case ".json":
                case ".zjson":
                    using (Stream stream = OpenData(file, extension == ".zjson"))
                    {
                        new JsonDotNetSerializer().Deserialize(out object obj, stream, typeof(T), true);
                        return obj;
                    }
                case ".pbn":
                case ".zpbn":
                    return BinaryContentManager.Singleton.Load(OpenData(file, extension == ".zpbn"));
                case ".png":
                    using (Stream stream = File.OpenRead(file))
                    {
                        var graphics = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                        return Texture2D.FromStream(graphics.GraphicsDevice, stream);
                    }
                default:
                    return base.ReadAsset<T>(name, null);
            }
        }

        Stream OpenData(string file, bool compressed)
        {
            byte[] data = _jsonCache.TryGetValue(Path.GetFullPath(file), out byte[] cached) ? cached : File.ReadAllBytes(file);
            return new MemoryStream(compressed ? ZlibStream.UncompressBuffer(data) : data);
        }

        /// <summary>MonoGame content; a .zxnb file is the zlib-compressed .xnb.</summary>
        protected override Stream OpenStream(string assetName)
        {
            string compressed = Path.Combine(RootDirectory, assetName + ".zxnb");
            if (File.Exists(compressed))
                return OpenData(compressed, true);
            return base.OpenStream(assetName);
        }
    }
}
