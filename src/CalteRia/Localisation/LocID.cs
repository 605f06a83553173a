using System;
using CalteRia.Attributes;

namespace CalteRia.Localisation
{
    /// <summary>
    /// The id of a localised string; GetString reads it in the current language.
    /// </summary>
    [SyrirenSerializable]
    public class LocID : CollectionIDStringIndexed
    {
        public LocID()
        {
        }

        public LocID(string id) : base(id)
        {
        }

        /// <summary>The id's index in the loaded tables (cached until the id changes), or -1.</summary>
        public int Index
        {
            get
            {
                if (_index == -1 && !IsEmpty && LocManager.Singleton != null)
                {
                    _index = LocManager.Singleton.GetIndex(ID);
                }
                return IsEmpty ? -1 : _index;
            }
        }

        public string GetString()
        {
            if (IsEmpty)
                return "";
            return LocManager.Singleton != null ? LocManager.Singleton.GetString(ID) : ID;
        }
    }

    /// <summary>
    /// The code of a language, as LocManager lists them.
    /// </summary>
    [SyrirenSerializable]
    public class LanguageID : CollectionIDString
    {
        public LanguageID()
        {
        }

        public LanguageID(string id) : base(id)
        {
        }
    }
}
