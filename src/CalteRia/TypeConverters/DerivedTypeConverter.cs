using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalteRia.Helper;

namespace CalteRia.TypeConverters
{
    /// <summary>For a string property that names a type: the editor offers the names of the classes derived from T.</summary>
    public class DerivedTypeConverter<T> : StringConverter, IDerivedTypeConverter
    {
        public Type Type => typeof(T);

        /// <summary>The full names of the non-abstract classes of the loaded assemblies that are T or derive from it.</summary>
        public List<string> Values
        {
            get
            {
                var values = new List<string> { "" };
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    values.AddRange(Helpers.GetLoadableTypes(assembly)
                        .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                        .Select(t => t.FullName));
                }
                return values;
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Values);
        }
    }
}
