/*
 * Names a music event by string and resolves it lazily to an index into the audio manager's music
 * list. MusicIDProvider offers all current music names as choices and creates MusicID values from
 * them.
 */
using CalteRia.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CalteRia.Audio
{
    [SyrirenSerializable]
    public class MusicID : CollectionIDStringIndexed
    {
        public MusicID()
        {
        }

        public MusicID(string id) : base(id)
        {
        }

        public int GetIndex()
        {
            if (!IsEmpty)
            {
                // -1 means not yet resolved. A lookup that returns -1 is therefore retried on each
                // call, while a found index is cached for the life of the ID.
                if (_index == -1)
                {
                    _index = AudioManagerBase.Singleton.GetMusicIDByName(ID);
                }
                return _index;
            }
            return -1;
        }
    }

    public class MusicIDProvider : CollectionIDStringProvider
    {
        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            return new MusicID(id);
        }

        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            var ids = new List<string>();

            int count = AudioManagerBase.Singleton.GetMusicCount();

            for (int i = 0; i < count; i++)
            {
                ids.Add(AudioManagerBase.Singleton.GetMusicName(i));
            }

            return ids;
        }

        public override bool IsIDTypeSupported(Type type)
        {
            return typeof(MusicID).IsAssignableFrom(type);
        }
    }
}
