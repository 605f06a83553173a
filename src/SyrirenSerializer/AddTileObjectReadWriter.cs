/*
 * Reads and writes AddTileObject in binary on top of the GameObject2d layout. While
 * SyrirenObject.SerializingInstances is set, the base fields are followed by the tile type and a
 * zone rectangle. Otherwise only the base fields are stored, and Read and Write handle the two
 * cases the same way so the byte layout matches.
 */
using System.IO;
using Newtonsoft;
using Newtonsoft.Json;
using System.Collections.Generic;
using Syriren;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;

using Microsoft.Xna.Framework;


namespace SyrirenSerializer
{
    public class AddTileObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.AddTileObject";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new AddTileObject();
            base.Read(reader, ref obj);

            AddTileObject tileObj = (AddTileObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // The tile type is stored as its Int32 enum value, so renumbering TileIds members
                // changes how existing data reads back.
                tileObj.TileType = (TileIds)reader.ReadInt32();
                // The zone follows as X, Y, Width, Height Int32 values, matching the order in
                // Write.
                int x = reader.ReadInt32(), y = reader.ReadInt32();
                int width = reader.ReadInt32(), height = reader.ReadInt32();
                tileObj.Zone = new Rectangle(x, y, width, height);
            }
            else
            {
            }


        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            AddTileObject tileObj = (AddTileObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                writer.Write((int)tileObj.TileType);
                writer.Write(tileObj.Zone.X);
                writer.Write(tileObj.Zone.Y);
                writer.Write(tileObj.Zone.Width);
                writer.Write(tileObj.Zone.Height);
            }
            else
            {
            }

        }
        public override List<string> GetDendencies(object obj)
        {
            AddTileObject tileObj = (AddTileObject)obj;
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.AddTileObjectReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\GameObject\AddTileObjectSerializer.cs");
            // TileIds is listed because its values are cast to and from Int32 in the stream.
            dependencies.Add("CalteRia.Physic.TileIds");


            return dependencies;
        }
    }
}
