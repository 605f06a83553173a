/*
 * Static string helpers that rewrite asset paths between full, content-root-relative and
 * platform-specific forms. Most of them find the last separator or a marker substring and cut the
 * string around it. GetContentManagerRelativePath chains GetFolder, RemoveContentManagerPath and
 * RemoveWorkFilesPath, then appends the file name without its extension. GetFolder and the Remove
 * methods match only Path.DirectorySeparatorChar, while NormalizePath converts backslashes and the
 * alternate separator to it. Only AddContentManagerPath reads runtime state, taking the root
 * directory from ContextManager.Singleton.
 */
using System;
using System.Linq;
using System.IO;
using NLog;
using CalteRia.Context;

namespace CalteRia.Helper
{
    public static class PathManager
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        public static string GetContentManagerRelativePath(string path)
        {
            // The extension is dropped. With '/' as separator, "/x/Content/Gfx/Data/Ui/logo.png"
            // gives folder "/x/Content/Gfx/Data/Ui/", then "Gfx/Data/Ui/", then "Ui/", and the
            // result is "Ui/logo".
            string filename = GetFilename(path, true);
            return RemoveWorkFilesPath(RemoveContentManagerPath(GetFolder(path))) + filename;
        }

        public static string GetActorRelativePath(string path)
        {
            // The prefix is compared literally with a backslash, so a path normalized to '/' comes
            // back unchanged.
            if (!path.StartsWith("2d\\Actor2d"))
            {
                return path;
            }
            return path.Substring(("2d\\Actor2d").Length);
        }

        public static string GetPlatformFilename(string filename)
        {
            // Every occurrence of PLATFORM gains the platform name as a subfolder, e.g.
            // "PLATFORM\a.xnb" becomes "PLATFORM/" + Constants.PlatformName + "/a.xnb" when '/' is
            // the separator.
            return NormalizePath(filename.Replace("PLATFORM",
                "PLATFORM" + Path.DirectorySeparatorChar + Constants.PlatformName));
        }

        public static string GetFilename(string path, bool removeExtension)
        {
            if (removeExtension)
            {
                return Path.GetFileNameWithoutExtension(path);
            }
            return Path.GetFileName(path);
        }

        public static string GetFolderSafe(string path)
        {
            path = NormalizePath(path);
            var index = path.LastIndexOf(Path.DirectorySeparatorChar);

            if (index != -1)
            {
                // The returned folder keeps its trailing separator.
                return path.Substring(0, index + 1);
            }
            else //maybe no path at all was provided
            {
                return path;
            }
        }

        public static string GetFolder(string path)
        {
            var index = path.LastIndexOf(Path.DirectorySeparatorChar);

            if (index != -1)
            {
                return path.Substring(0, index + 1);
            }
            else //maybe no path at all was provided
            {
                return path;
            }
        }

        public static string RemoveFileExtension(string path)
        {
            // Finds the last dot anywhere in the string, so "dir.v2/file" becomes "dir".
            var index = path.LastIndexOf(".");

            if (index != -1)
            {
                return path.Substring(0, index);
            }
            else
            {
                return path;
            }
        }

        public static string RemoveWorkFilesPath(string path)
        {
            string cur = path;
            // The marker needs a separator on both sides, and everything up to and including its
            // last match is cut.
            string workPath = Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar;

            var index = cur.LastIndexOf(workPath);
            if (index != -1)
            {
                cur = cur.Remove(0, index + workPath.Length);
            }
            return cur;
        }

        public static string RemoveContentManagerPath(string path)
        {
            string cur = path;
            // With no leading separator, a folder such as "MyContent/" also matches.
            string contentPath = "Content" + Path.DirectorySeparatorChar;
            var index = cur.LastIndexOf(contentPath);
            if (index != -1)
            {
                cur = cur.Remove(0, index + contentPath.Length);
            }
            return cur;
        }

        public static string AddContentManagerPath(string path)
        {
            if (ContextManager.Singleton != null)
            {
                // The path is appended as given, without normalization.
                return ContextManager.Singleton.GlobalContentManager.RootDirectory + Path.DirectorySeparatorChar + path;
            }
            _log.Error("Accessing context manager singleton but it's created, did you initiated the engine? ");
            return path;
        }

        public static string NormalizePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        public static string RemoveInvalidCharacters(string filename)
        {
            // Strips each character in the platform's invalid file name set from the whole string.
            return Path.GetInvalidFileNameChars().Aggregate(filename,
                (current, c) => current.Replace(c.ToString(), string.Empty));
        }
    }
}
