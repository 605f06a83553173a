/*
 * Provides static entry points for saving, loading and populating objects as JSON, either to a
 * path or to a stream. Path-based calls normalise the path first, then open the file and pass the
 * stream to the matching stream overload. Each stream overload calls Init, which lazily creates
 * one shared JsonDotNetSerializer that does the actual work. After a file is saved, the content
 * loaded for that path is unloaded from the context manager.
 */
using System;
using System.IO;
using NLog;
using CalteRia.Context;
using CalteRia.Helper;

namespace CalteRia.Serializer
{
    public static class JsonSerializerHelper
    {
        static IJsonSerialiser _serializer;
        private static Logger _log = LogManager.GetCurrentClassLogger();
        public static bool Serialize(object obj, string path)
        {
            // Passing true creates the target directory when it is missing, so saving into a new
            // folder works. Any existing file is removed before File.Create writes a fresh one.
            path = ValidateJsonPath(path,true);

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            FileStream stream = File.Create(path);
            if (stream != null)
            {
                Init();

                var val = _serializer.Serialize(obj, stream);
                _log.Debug("Saved object '{0}' to json file {1}", obj.GetType().Name, path);
                stream.Close();

                // The key passed is the saved path with its extension removed, converted to a
                // content-manager-relative path, so the unload targets content loaded from that
                // file.
                ContextManager.Singleton.UnloadContent(PathManager.GetContentManagerRelativePath(Path.ChangeExtension(path,null)));

                return val;
            }
            _log.Error("Could not open file '{0}' for json serialization", path);
            return false;
        }

        public static bool Deserialize(out object obj, string path, bool canThrow=false)
        {
            // No directory is created here. A missing file returns false, sets obj to null and
            // logs an error.
            path = ValidateJsonPath(path);

            if (File.Exists(path))
            {
                var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (stream != null)
                {
                    var ret = Deserialize(out obj, stream, canThrow);
                    stream.Close();
                    return ret;
                }
            }

            obj = null;
            _log.Error("Could not open file '{0}' for json deserialization", path);
            return false;
        }

        public static bool Populate(object obj, string path)
        {
            path = ValidateJsonPath(path);

            // This overload does not check that the file exists first, so a missing file makes
            // File.Open throw instead of returning false.
            var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            if (stream != null)
            {
                var ret = Populate(obj, stream);
                _log.Debug("Read json file " + path);
                stream.Close();
                return ret;
            }

            obj = null;
            _log.Error("Could not open file '" + path + "' for json deserialization");
            return false;
        }

        public static bool Serialize(object obj, Stream stream)
        {
            Init();

            return _serializer.Serialize(obj, stream);
        }

        public static bool Deserialize(out object obj, Stream stream, bool canThrow=false)
        {
            Init();

            return _serializer.Deserialize(out obj, stream, canThrow);
        }

        public static bool Populate(object obj, Stream stream)
        {
            Init();

            return _serializer.Populate(obj, stream);
        }

        public static bool Compress(Stream inStream, Stream outStream)
        {
            Init();

            return _serializer.Compress(inStream, outStream);
        }

        private static string ValidateJsonPath(string path, bool createPathIfNotExist = false)
        {
            // The extension comparison is exact and case-sensitive, so "level" becomes
            // "level.json" and "data.JSON" becomes "data.JSON.json".
            var extension = new FileInfo(path).Extension;

            if (extension != ".json")
            {
                path += ".json";
            }

            // Relative paths are resolved against RawDataPath when it is set; otherwise they stay
            // relative to the working directory.
            if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(SyrirenContentManager.RawDataPath))
            {
                path = Path.Combine(SyrirenContentManager.RawDataPath, path);
            }

            var fileInfo = new FileInfo(path);
            var dir = fileInfo.Directory;
            
            if(createPathIfNotExist && !dir.Exists)
            {
                dir.Create();
            }

            return path;
        }

        private static void Init()
        {
            if (_serializer == null)
            {
                _serializer = new JsonDotNetSerializer();
            }
        }

        public static string GetTypeString(Type type)
        {
            // Produces a name of the form "Namespace.Type, AssemblyName", without version, culture
            // or key.
            var ret = type.FullName + ", " + type.Assembly.GetName().Name;
            return ret;
        }
    }
}
