/*
 * Reflection helpers that find a type's parameterless instance constructor, plus the instance
 * properties and fields the type itself declares, whatever their visibility.
 */
using System;
using System.Reflection;

namespace Microsoft.Xna.Framework.Content
{
    public static class ContentExtensions
    {
        public static ConstructorInfo GetDefaultConstructor(this Type type)
        {
            // Non-public constructors are included, and GetConstructor returns null when the type
            // has no parameterless instance constructor.
            BindingFlags flags =  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (type.GetConstructor(flags, null, new Type[0], null));                   
        }

        public static PropertyInfo[] GetAllProperties(this Type type)
        {
            // DeclaredOnly leaves out members inherited from base types, and omitting Static
            // leaves out static properties.
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (type.GetProperties(flags));  
        }

        public static FieldInfo[] GetAllFields(this Type type)
        {
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (type.GetFields(flags));
        }
    }
}
