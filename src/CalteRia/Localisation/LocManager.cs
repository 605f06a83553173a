using System;
using System.Collections.Generic;

namespace CalteRia.Localisation
{
    /// <summary>
    /// The game's text, one string table per language, looked up by id. A string missing from the
    /// current language falls back to the first language added; an id missing from every table
    /// reads as the id itself, so that missing text shows where it is missing.
    /// </summary>
    public class LocManager
    {
        public static LocManager Singleton { get; private set; }

        readonly List<string> _languages = new List<string>();
        readonly List<Dictionary<string, string>> _tables = new List<Dictionary<string, string>>();
        readonly List<string> _ids = new List<string>();
        readonly Dictionary<string, int> _indexById = new Dictionary<string, int>();

        public LocManager()
        {
            Singleton = this;
        }

        /// <summary>The language codes, in the order they were added.</summary>
        public IReadOnlyList<string> Languages => _languages;

        /// <summary>Switching it sends the engine's LanguageChange message, so menus and HUDs refresh their text.</summary>
        public int CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                Messaging.MessageSystem.Singleton?.SendMessage(null, (int)Messaging.MessageType.LanguageChange);
            }
        }
        private int _currentLanguage;

        /// <summary>Adds the languages of a content file: for each language code, its strings by id.</summary>
        public void Load(string path)
        {
            var tables = Context.ContextManager.Singleton.LoadContent<Dictionary<string, Dictionary<string, string>>>(path, true, false);
            foreach (KeyValuePair<string, Dictionary<string, string>> table in tables)
                AddLanguage(table.Key, table.Value);
        }

        public void AddLanguage(string code, IDictionary<string, string> strings)
        {
            _languages.Add(code);
            _tables.Add(new Dictionary<string, string>(strings));
            foreach (string id in strings.Keys)
            {
                if (!_indexById.ContainsKey(id))
                {
                    _indexById[id] = _ids.Count;
                    _ids.Add(id);
                }
            }
        }

        /// <summary>The index of an id across all tables, or -1 when no table has it.</summary>
        public int GetIndex(string id)
        {
            return id != null && _indexById.TryGetValue(id, out int index) ? index : -1;
        }

        public string GetString(string id)
        {
            return GetStringForLanguage(id, CurrentLanguage);
        }

        public string GetString(int index)
        {
            return index >= 0 && index < _ids.Count ? GetString(_ids[index]) : "";
        }

        public string GetStringForLanguage(string id, int language)
        {
            if (string.IsNullOrEmpty(id))
                return "";

            if (language >= 0 && language < _tables.Count && _tables[language].TryGetValue(id, out string text))
                return text;

            if (_tables.Count > 0 && _tables[0].TryGetValue(id, out text))
                return text;

            return id;
        }

        /// <summary>Kana, CJK ideographs and their punctuation, and full-width forms.</summary>
        public static bool IsJapaneseCharacter(char c)
        {
            return (c >= '\u3000' && c <= '\u30FF')
                || (c >= '\u3400' && c <= '\u4DBF')
                || (c >= '\u4E00' && c <= '\u9FFF')
                || (c >= '\uFF00' && c <= '\uFFEF');
        }
    }
}
