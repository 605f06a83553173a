/*
 * Converts a string to a requested Type; CanConvert reports which types are handled.
 */
using System;

namespace CalteRia.Serializer
{
    public interface IStringConverter
    {
        object FromString(string value, Type objectType);

        bool CanConvert(Type objectType);
    }
}
