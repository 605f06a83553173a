/*
 * Supplies sound identifiers to the CollectionIDString machinery. GetValues reads each SFX name
 * from AudioManagerBase.Singleton by index, CreateID wraps a chosen string in a SoundID, and
 * IsIDTypeSupported accepts SoundID and any subclass. SoundItem holds one SoundID and shows its ID
 * text.
 */
using CalteRia.Context;
using System.Collections.Generic;
using System.Xml.Serialization;
using CalteRia.Utilities;

namespace CalteRia.Audio
{
    public class SoundIDProvider : CollectionIDStringProvider
    {
        #region CollectionIDStringProvider impl

        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            return new SoundID(id);
        }

        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            List<string> ids = new List<string>();

            // Names are read in index order from 0 to GetSFXCount() - 1, so the list follows the
            // audio manager's order, and a count of zero gives an empty list.
            for (int i = 0, c = AudioManagerBase.Singleton.GetSFXCount(); i < c; ++i)
            {
                ids.Add(AudioManagerBase.Singleton.GetSFXName(i));
            }

            return ids;
        }

        public override bool IsIDTypeSupported(System.Type type)
        {
            return typeof(SoundID).IsAssignableFrom(type);
        }

        #endregion
    }

	public class SoundItem
	{
		public SoundItem()
		{
			Snd = new SoundID();
		}

		public SoundItem(SoundID snd)
		{
			Snd = snd;
		}

		public override string ToString()
		{
			return Snd.ID;
		}

		public SoundID Snd { get; set; }
	}
}
