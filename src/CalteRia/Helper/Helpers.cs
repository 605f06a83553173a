using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CalteRia.Helper
{
    public static class Helpers
    {
        /// <summary>How the content converters parse numbers: culture-free floats, as the data writes them.</summary>
        public static NumberStyles NumberFormat => NumberStyles.Float;

        static readonly ConcurrentDictionary<string, Type> _typesByName = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Finds a type by its full or assembly-qualified name in every loaded assembly (content
        /// names engine, game and serializer types alike). Null when there is none.
        /// </summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            if (_typesByName.TryGetValue(typeName, out Type cached))
                return cached;

            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                string fullName = typeName.Split(',')[0].Trim();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(fullName, false);
                    if (type != null)
                        break;
                }
            }

            if (type != null)
                _typesByName[typeName] = type;
            return type;
        }

        /// <summary>The types of an assembly that can be loaded, even when some of its types cannot.</summary>
        public static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// The short name of a context, whether it is named by a type ("CalteRia.Stages.Stage"
        /// gives "Stage") or by a content path ("Menus\Title.zjson" gives "Title").
        /// </summary>
        public static string SimplifyContextName(string contextName)
        {
            if (string.IsNullOrEmpty(contextName))
                return "";

            Type type = GetType(contextName);
            if (type != null)
                return type.Name;

            return Path.GetFileNameWithoutExtension(contextName.Replace('\\', '/'));
        }

        /// <summary>"512 B", "1.5 KB", "2 MB"...</summary>
        public static string ToHumanReadableByteSize(int byteCount)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double size = byteCount;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>The list from its last item to its first, without copying it.</summary>
        public static IEnumerable<T> FastReverse<T>(List<T> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
                yield return list[i];
        }

        /// <summary>Removes and returns the last item of the list.</summary>
        public static T PopBack<T>(this List<T> list)
        {
            T item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }

        /// <summary>Removes and returns the first item of the list.</summary>
        public static T PopFront<T>(this List<T> list)
        {
            T item = list[0];
            list.RemoveAt(0);
            return item;
        }

        /// <summary>A Unix time in seconds as a local DateTime.</summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
        }
    }
}
