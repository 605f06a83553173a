/*
 * Handles the size-prefixed section shared by serialized objects. Write stores the stream position
 * and writes a placeholder size. EndWrite later patches in the real length and restores the
 * position, so EndWrite must follow Write on the same stream. On reading, EndRead writes the
 * loaded object back out into a byte buffer kept on it.
 */
using CalteRia.BinaryContent;
using System.IO;
using System.Collections.Generic;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;

namespace SyrirenSerializer
{
    public class SyrirenObjectReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return ("CalteRia.SyrirenObject");
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);
            dependencies.Add("SyrirenSerializer.SyrirenObjectReadWriter");
            dependencies.Add(@"Engine\System\Serializer\SyrirenObjectSerializer.cs");
            return (dependencies);
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new SyrirenObject();
            base.Read(reader, ref obj);
            SyrirenObject data = (SyrirenObject)obj;
            data.DataSize = reader.ReadInt32();
            // Keeping this instance lets EndRead call Write on the actual runtime read-writer,
            // including derived ones.
            data.ReadWriter = this;
            if (SyrirenObject.SerializingInstances)
            {
            }
            else
            {
            }
        }

        public override void EndRead(BinaryReader i_reader, ref object i_object)
        {
            base.EndRead(i_reader, ref i_object);
            SyrirenObject data = (SyrirenObject)i_object;
            // The buffer is reused when it is at least DataSize long and allocated otherwise; a
            // DataSize of zero skips the write below.
            if (data.SerializedData == null || data.SerializedData.Length < data.DataSize)
                data.SerializedData = new byte[data.DataSize];
            if (data.DataSize > 0)
            {
                // The MemoryStream wraps the array without growing it, so the re-serialized form
                // must fit within the array's length.
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream(data.SerializedData)))
                {
                    data.ReadWriter.Write(writer, data);
                }
            }
        }


        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);
            SyrirenObject data = (SyrirenObject)obj;
            data.DataStartPos = (int)writer.BaseStream.Position;
            writer.Write(data.DataSize);
            if (SyrirenObject.SerializingInstances)
            {
            }
            else
            {
            }
        }

        public override void EndWrite(BinaryWriter writer, object obj)
        {
            base.EndWrite(writer, obj);
            SyrirenObject data = (SyrirenObject)obj;
            
            // The length counts from the size field itself. With DataStartPos 100 and the stream
            // at 164, the value 64 is written at offset 100 and the position returns to 164.
            int nextObjectPos = (int)writer.BaseStream.Position - data.DataStartPos;
            writer.BaseStream.Position = data.DataStartPos;
            writer.Write(nextObjectPos);
            writer.BaseStream.Position = data.DataStartPos + nextObjectPos;
        }
    }
}
