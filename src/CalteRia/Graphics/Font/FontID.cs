using System;
using CalteRia.Attributes;

namespace CalteRia.Graphics.Font
{
    /// <summary>The name of a font of the FontManager (the font list's file name less "Settings").</summary>
    [SyrirenSerializable]
    public class FontID : CollectionIDStringIndexed, ICloneable
    {
        public FontID()
        {
        }

        public FontID(string id) : base(id)
        {
        }

        /// <summary>The font's index; the first font when the name is empty or unknown.</summary>
        public int GetFontIndex()
        {
            if (IsEmpty)
                return 0;
            if (_index == -1)
                _index = Renderer.Singleton.FontManager.GetFontIndex(ID);
            return _index;
        }

        public IFontInfo GetFontInfo()
        {
            return Renderer.Singleton.FontManager.GetFontInfo(GetFontIndex());
        }

        public object Clone()
        {
            return new FontID(ID);
        }
    }
}
