/*
 * Names a sound effect by string and lazily resolves it, with caching, to an index into the audio
 * manager's SFX list; -1 means empty or not yet found.
 */
using CalteRia.Attributes;
using System.Diagnostics.CodeAnalysis;

namespace CalteRia.Audio
{
    [SyrirenSerializable]
    public class SoundID : CollectionIDStringIndexed
    {
        public SoundID()
        {
        }

        public SoundID(string id) : base(id)
        {
        }

        public int GetIndex()
        {
            if (!IsEmpty)
            {
                if (_index == -1)
                {
                    _index = AudioManagerBase.Singleton.GetSFXIDByName(ID);
                }
                return _index;
            }
            return -1;
        }
    }
}
