/*
 * Gives property editors a fixed drop-down of tileset animation names: an empty entry followed by
 * the names of the TilesetAnims enum nested in a type looked up by name. The list is static and
 * filled once by the first instance, so every later instance shares it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia.Helper;

namespace CalteRia.TypeConverters
{
	public class TileAnimInfoTypeConverter : StringConverter
	{
        private static List<string> tileAnimValues = null;

        public TileAnimInfoTypeConverter() : base()
        {
            FillList();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// Exclusive means only the listed names can be chosen, not free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(tileAnimValues);
        }
        /// <summary>
        /// Fills the list with the names of the tileset animations.
        /// </summary>
        private void FillList()
        {
            if (tileAnimValues == null)
            {
                tileAnimValues = new List<string>();

                tileAnimValues.Add("");

                Type tileAnimType = Helpers.GetType("Syriren.Game.Data.TileLayerAnimationSettings, Syriren");


                // If the type lookup fails, the list keeps only the empty entry.
                if (tileAnimType != null)
                {
                    Type animType = tileAnimType.GetNestedType("TilesetAnims");
                    foreach (string typeName in Enum.GetNames(animType))
                    {
                        tileAnimValues.Add(typeName);
                    }
                    
                }
            }
        }
		
	}
}
