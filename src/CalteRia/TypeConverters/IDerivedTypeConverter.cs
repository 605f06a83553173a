/*
 * Converter contract exposing a Type and a list of string values.
 */
using System;
using System.Collections.Generic;

namespace CalteRia.TypeConverters
{
    public interface IDerivedTypeConverter
    {
        Type Type { get; }

        List<string> Values { get; }
    }
}
