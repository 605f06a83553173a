/*
 * Reads and writes Actor2d in binary by adding a collision rectangle to the animated game object
 * layout. Read and Write both call the base read-writer first, so the stream holds the
 * GameObject2d and AnimatedGameObject fields ahead of the four collision integers, and the two
 * methods must keep that order. The same collision fields are stored whether or not
 * SyrirenObject.SerializingInstances is set. GetDendencies extends the base list with this
 * read-writer and its source entry.
 */
using System.IO;
using Newtonsoft;
using Newtonsoft.Json;
using System.Collections.Generic;
using Syriren;
using CalteRia;
using CalteRia.GameObject;

using Microsoft.Xna.Framework;


namespace SyrirenSerializer
{
    public class Actor2dReadWriter : AnimatedGameObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Actor2d";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target means this reader constructs the Actor2d, so base.Read fills an object
            // of the most derived type rather than a plain AnimatedGameObject.
            if (obj == null) obj = new Actor2d();
            base.Read(reader, ref obj);

            Actor2d actor2d = (Actor2d)obj;
            
            if (SyrirenObject.SerializingInstances)
            {
                
                // The collision box is four Int32 values in X, Y, Width, Height order, the same
                // order Write emits them.
                int x = reader.ReadInt32(), y = reader.ReadInt32();
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                actor2d.CollisionBox = new Rectangle(x, y, width, height);
                
            }
            else
            {
                int x = reader.ReadInt32(), y = reader.ReadInt32();
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                actor2d.CollisionBox = new Rectangle(x, y, width, height);
            }


        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            Actor2d actor2d = (Actor2d)obj;

            if (SyrirenObject.SerializingInstances)
            {

                writer.Write(actor2d.CollisionBox.X);
                writer.Write(actor2d.CollisionBox.Y);
                writer.Write(actor2d.CollisionBox.Width);
                writer.Write(actor2d.CollisionBox.Height);
            }
            else
            {

                writer.Write(actor2d.CollisionBox.X);
                writer.Write(actor2d.CollisionBox.Y);
                writer.Write(actor2d.CollisionBox.Width);
                writer.Write(actor2d.CollisionBox.Height);
            }

        }
        public override List<string> GetDendencies(object obj)
        {
            Actor2d actor2d = (Actor2d)obj;
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.Actor2dReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\Actor2dSerializer.cs");


            return dependencies;
        }
    }
}
