/*
 * Supplies audio parameter IDs to ID-string collections. It builds AudioParameterID instances from
 * strings, lists the global parameter names the audio manager reports, and accepts
 * AudioParameterID or any type derived from it.
 */
using CalteRia;
using System;
using System.Collections.Generic;

namespace CalteRia.Audio
{
    public class AudioParameterIDProvider : CollectionIDStringProvider
    {
        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            return new AudioParameterID(id);
        }

        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            List<string> list = new List<string>();
            // The count is read from the singleton on each pass. Names are added in index order,
            // so entry i comes from GetGlobalParameterName(i).
            for (int i = 0; i < AudioManagerBase.Singleton.GetGlobalParameterCount(); i++)
            {
                list.Add(AudioManagerBase.Singleton.GetGlobalParameterName(i));
            }

            return list;
        }

        public override bool IsIDTypeSupported(Type type)
        {
            return typeof(AudioParameterID).IsAssignableFrom(type);
        }
    }
}
