/*
 * Identifies a global audio parameter by its string ID. GetIndex resolves it to a numeric index
 * through the audio manager singleton and caches that index.
 */
using CalteRia;
using CalteRia.Attributes;

namespace CalteRia.Audio
{
    [SyrirenSerializable]
    public class AudioParameterID : CollectionIDStringIndexed
    {
        public AudioParameterID() : base()
        {
        }

        public AudioParameterID(string id) : base(id)
        {
        }

        public int GetIndex()
        {
            if (!IsEmpty)
            {
                // A value of -1 means the index is not resolved yet. If the lookup itself returns
                // -1, the manager is asked again on the next call.
                if (_index == -1)
                {
                    _index = AudioManagerBase.Singleton.GetGlobalParameterByName(ID);
                }
                return _index;
            }

            return -1;
        }
    }
}
