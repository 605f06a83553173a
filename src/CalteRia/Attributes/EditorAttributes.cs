using System;

namespace CalteRia.Attributes
{
    /// <summary>
    /// Editor metadata: the string property holds the path of a file of the given kind, relative
    /// to the content folder. Folder and Filter narrow the file picker.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilePathAttribute : Attribute
    {
        public string Folder { get; private set; }
        public string Filter { get; private set; }

        public FilePathAttribute(string folder, string filter)
        {
            Folder = folder;
            Filter = filter;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TexturePathAttribute : Attribute
    {
        public string Folder { get; private set; } = "";

        public TexturePathAttribute()
        {
        }

        public TexturePathAttribute(string folder)
        {
            Folder = folder;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AnimationPathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ActorPathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParticlePathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GameMenuPathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ScenePathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PlayfieldPathAttribute : Attribute
    {
    }

    /// <summary>
    /// Editor metadata: names, by assembly-qualified type name, an attribute that the editor adds
    /// to the class (and its constructor argument), so that the engine need not reference the
    /// editor's assemblies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TypeDecoratorAttribute : Attribute
    {
        public string AttributeTypeName { get; private set; }
        public string Argument { get; private set; }

        public TypeDecoratorAttribute(string attributeTypeName)
        {
            AttributeTypeName = attributeTypeName;
        }

        public TypeDecoratorAttribute(string attributeTypeName, string argument)
        {
            AttributeTypeName = attributeTypeName;
            Argument = argument;
        }
    }
}

namespace CalteRia.Attributes
{
    /// <summary>Limits the objects an editor list offers for a property to those of SupportedType.</summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class FilterAttribute : System.Attribute
    {
        public FilterAttribute(System.Type supportedType)
        {
            SupportedType = supportedType;
        }

        public System.Type SupportedType { get; }
    }
}
