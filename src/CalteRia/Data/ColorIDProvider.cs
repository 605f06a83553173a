/*
 * Supplies the color identifiers offered for selection. It lists the names of the colors defined
 * in the engine settings, wraps a chosen string in a new ColorID, and accepts ColorID and any type
 * derived from it. Enumerating the provider itself yields the same name list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CalteRia.Data;
using CalteRia.Types;

namespace CalteRia.Data
{
    public class ColorIDProvider : CollectionIDStringProvider, IEnumerable<string>, IEnumerable
    {
        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            return new ColorID(id);
        }

        public override bool IsIDTypeSupported(Type type)
        {
            return typeof(ColorID).IsAssignableFrom(type);
        }

        public string Editor => null;

        /// <summary>
        /// The source argument is never read, which is why enumeration can pass null. A new list is
        /// built on each call, so it reflects DefinedColors at that moment.
        /// </summary>
        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            List<string> result = new List<string>();

            foreach (var item in EngineSettings.Singleton.DefinedColors)
                result.Add(item.Name);

            return result;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return GetValues(null).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetValues(null).GetEnumerator();
        }
    }
}
