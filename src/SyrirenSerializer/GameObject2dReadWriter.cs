/*
 * Reads and writes GameObject2d in binary, and the other game object read-writers here build on
 * it. Read creates the object if needed and lets the base read-writer consume its part. It then
 * reads either the full instance record or only the class priority, depending on
 * SyrirenObject.SerializingInstances, and Write mirrors both cases. Derived read-writers append
 * their own fields after these, so any change here shifts their data too.
 */
using System.IO;

using Syriren;
using CalteRia;

using Microsoft.Xna.Framework;


namespace SyrirenSerializer
{
    public class GameObject2dReadWriter : SyrirenObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject2d";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new GameObject2d();
            base.Read(reader, ref obj);

            GameObject2d gObj = (GameObject2d)obj;
            if (SyrirenObject.SerializingInstances)
            {
                
                // The instance layout is ClassPriority and InstancePriority as Int32, then Name,
                // then Position as three Singles (X, Y, Z), then StartActive.
                gObj.ClassPriority = (PrioritySettings.Priority)reader.ReadInt32();
                gObj.InstancePriority = (PrioritySettings.Priority)reader.ReadInt32();
                
                gObj.Name = reader.ReadString();
                
                float px = reader.ReadSingle(), py = reader.ReadSingle(), pz = reader.ReadSingle();
                gObj.Position = new Vector3(px, py, pz);

                gObj.StartActive = reader.ReadBoolean();
                
            }
            else
            {
                gObj.ClassPriority = (PrioritySettings.Priority)reader.ReadInt32();
                
            }
        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            GameObject2d gObj = (GameObject2d)obj;
            if (SyrirenObject.SerializingInstances)
            {
                writer.Write((int)gObj.ClassPriority);
                writer.Write((int)gObj.InstancePriority);

                // A null Name is stored as an empty string, so it reads back as an empty string.
                writer.Write(gObj.Name == null ? "" : gObj.Name);

                writer.Write(gObj.Position.X); writer.Write(gObj.Position.Y); writer.Write(gObj.Position.Z);

                writer.Write(gObj.StartActive);
            }
            else
            {
                // Class data carries only the class priority, so it must be read back with
                // SyrirenObject.SerializingInstances in the same state it had when written.
                writer.Write((int) gObj.ClassPriority);

            }

        }
        public override System.Collections.Generic.List<string> GetDendencies(object obj)
        {
            GameObject2d gObj = (GameObject2d)obj;
            System.Collections.Generic.List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.GameObject2dReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\GameObject2dSerializer.cs");
            // Priority is a nested enum, which is why its type name uses the "+" separator.
            dependencies.Add("Syriren.PrioritySettings+Priority");

            return dependencies;
        }
    }
}
