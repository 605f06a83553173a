using System.Collections.Generic;
using System.IO;
using CalteRia.BinaryContent;

namespace CalteRia.DLC
{
    /// <summary>Content files delivered in one file (a downloaded pack): the content manager loads from it what is not on disk.</summary>
    public class DLCPack
    {
        public string Name { get; set; } = "";

        /// <summary>The files, by their path under the content root with extension, '/' separated.</summary>
        public Dictionary<string, byte[]> Files { get; set; } = new Dictionary<string, byte[]>();
    }

    /// <summary>Reads and writes a DLCPack; a pack read is handed to the content managers.</summary>
    public class DLCPackReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return typeof(DLCPack).FullName;
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            base.Read(reader, ref obj);
            var pack = new DLCPack { Name = reader.ReadString() };
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string path = reader.ReadString();
                pack.Files[path] = reader.ReadBytes(reader.ReadInt32());
            }
            obj = pack;
            SyrirenContentManager.AddDLCPack(pack);
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var pack = (DLCPack)obj;
            writer.Write(pack.Name);
            writer.Write(pack.Files.Count);
            foreach (KeyValuePair<string, byte[]> file in pack.Files)
            {
                writer.Write(file.Key);
                writer.Write(file.Value.Length);
                writer.Write(file.Value);
            }
        }
    }
}
