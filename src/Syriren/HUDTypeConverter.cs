/*
 * Supplies a fixed drop-down list of HUD type names as the only allowed string values for a
 * property. The list is built into a static field on the first construction that finds it null,
 * and later instances reuse it. It holds an empty entry, then each loadable type in the
 * Syriren.Game.HUD namespace of the assembly containing Syriren.Syriren whose base-type chain
 * reaches GameHUD.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

using CalteRia.Helper;
using CalteRia.Scene.HUD;

namespace Syriren
{
    public class HUDTypeConverter : StringConverter
    {
        public HUDTypeConverter() : base()
        {
            this.FillList();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning true limits edits to entries from the list, with no free text.
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(hudValues);
        }

        private void FillList()
        {
            if(hudValues == null)
            {
                hudValues = new List<string>();
                // The empty string is the first choice, ahead of the type names.
                hudValues.Add("");

                foreach (Type t in Helpers.GetLoadableTypes(Assembly.GetAssembly(Helpers.GetType("Syriren.Syriren, Syriren"))))
                {
                    if (t.Namespace == "Syriren.Game.HUD")
                    {
                        bool isHUD = false;

                        // Walking up the whole chain counts indirect subclasses of GameHUD too.
                        // The walk starts at the base type, so it never compares t itself with
                        // GameHUD.
                        for (Type parent = t.BaseType; parent != null && !isHUD; parent = parent.BaseType)
                        {
                            if (parent == typeof(GameHUD))
                            {
                                isHUD = true;
                            }
                        }

                        if (isHUD)
                        {
                            // Stored as an assembly-qualified name with ", Syriren" appended.
                            hudValues.Add(t.FullName + ", Syriren");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every converter instance.
        /// </summary>
        private static List<string> hudValues;
    }
}
