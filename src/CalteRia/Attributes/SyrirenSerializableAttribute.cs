using System;

namespace CalteRia.Attributes
{
    /// <summary>
    /// Marks a class or struct whose content the engine serialises with a binary read/writer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public class SyrirenSerializableAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a generic type whose closed forms are serialised by the generic read/writer of the
    /// same name in SyrirenSerializers.dll (Pair`2 by SyrirenSerializer.PairReadWriter`2).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class SyrirenSerializedGenericAttribute : Attribute
    {
    }
}
