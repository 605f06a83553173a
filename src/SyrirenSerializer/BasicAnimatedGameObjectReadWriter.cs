/*
 * Reads and writes BasicAnimatedGameObject in binary, built on the GameObject2d layout. Only while
 * SyrirenObject.SerializingInstances is set does it store seven animation fields after the base
 * data. In the other mode nothing beyond the base fields is written or read. GetDendencies adds
 * this read-writer, its source entry and, when one is named, the animation set file under Data.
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
    public class BasicAnimatedGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.BasicAnimatedGameObject";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new BasicAnimatedGameObject();
            base.Read(reader, ref obj);

            BasicAnimatedGameObject agObj = (BasicAnimatedGameObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // The field order is string, Int32, bool, Int32, Single, bool, bool, and it must
                // match Write exactly. BinaryReader has no field markers, so swapping two lines
                // here misreads every field after them.
                agObj.AnimationSet = reader.ReadString();
                agObj.CurrentAnimation = reader.ReadInt32();
                agObj.HorizontalFlip = reader.ReadBoolean();
                agObj.InitialFrame = reader.ReadInt32();
                agObj.Rotation = reader.ReadSingle();
                agObj.UseRandomFrame = reader.ReadBoolean();
                agObj.VerticalFlip = reader.ReadBoolean();
            }
            else
            {
            }


        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            BasicAnimatedGameObject agObj = (BasicAnimatedGameObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // A null AnimationSet is written as an empty string. GetDendencies likewise treats
                // a null or empty name as meaning there is no file.
                writer.Write(agObj.AnimationSet == null ? "" : agObj.AnimationSet);
                writer.Write(agObj.CurrentAnimation);
                writer.Write(agObj.HorizontalFlip);
                writer.Write(agObj.InitialFrame);
                writer.Write(agObj.Rotation);
                writer.Write(agObj.UseRandomFrame);
                writer.Write(agObj.VerticalFlip);
            }
            else
            {
            }

        }
        public override List<string> GetDendencies(object obj)
        {
            BasicAnimatedGameObject agObj = (BasicAnimatedGameObject)obj;
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.BasicAnimatedGameObjectReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\GameObject\BasicAnimatedGameObjectSerializer.cs");

            if (agObj.AnimationSet != null && agObj.AnimationSet.Length > 0)
                dependencies.Add(@"Data\" + agObj.AnimationSet);

            return dependencies;
        }
    }
}
