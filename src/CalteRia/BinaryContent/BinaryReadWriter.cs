using System;
using System.Collections.Generic;
using System.IO;
using CalteRia.Helper;

namespace CalteRia.BinaryContent
{
    /// <summary>
    /// Reads and writes one kind of object in the engine's binary content format. A stored object
    /// starts with the full name of its read/writer's type (written when writeType is set), then
    /// the data that Write puts down and Read takes back in the same order. LinkedClass names the
    /// type of object the read/writer handles.
    /// </summary>
    public abstract class BinaryReadWriter
    {
        Type _linkedType;
        bool _linkedTypeResolved;

        /// <summary>The full or assembly-qualified name of the class this read/writer handles; null for none.</summary>
        public virtual string LinkedClass()
        {
            return null;
        }

        public Type LinkedType()
        {
            if (!_linkedTypeResolved)
            {
                _linkedType = Helpers.GetType(LinkedClass());
                _linkedTypeResolved = true;
            }
            return _linkedType;
        }

        /// <summary>Writes the type tag when writeType is set, then the object's data.</summary>
        public virtual void Write(BinaryWriter writer, object obj, bool writeType)
        {
            if (writeType)
            {
                writer.Write(GetType().FullName);
            }
            Write(writer, obj);
        }

        /// <summary>Writes the object's data.</summary>
        public virtual void Write(BinaryWriter writer, object obj)
        {
        }

        /// <summary>Called once the object and everything it holds are written.</summary>
        public virtual void EndWrite(BinaryWriter writer, object obj)
        {
        }

        /// <summary>Reads the object's data into obj, creating it when obj is null.</summary>
        public virtual void Read(BinaryReader reader, ref object obj)
        {
        }

        /// <summary>Called once the object and everything it holds are read.</summary>
        public virtual void EndRead(BinaryReader reader, ref object obj)
        {
        }

        /// <summary>The files (read/writers, sources) the stored object depends on; overrides add theirs.</summary>
        public virtual List<string> GetDendencies(object obj)
        {
            return new List<string>();
        }

        public List<string> GetDependencies(object obj)
        {
            return GetDendencies(obj);
        }

        /// <summary>Forgets what the read/writer kept between objects.</summary>
        public virtual void Reset()
        {
        }
    }
}
