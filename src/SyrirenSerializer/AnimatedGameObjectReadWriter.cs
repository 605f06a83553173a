/*
 * Reads and writes AnimatedGameObject in binary after the GameObject2d fields. It always stores
 * the animation set name. The FaceRightOnStart flag is stored only while
 * SyrirenObject.SerializingInstances is set, and Read and Write branch on the same flag so their
 * bytes line up. GetDendencies adds the referenced animation set file under Data when a name is
 * present.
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
    public class AnimatedGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.AnimatedGameObject";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new AnimatedGameObject();
            base.Read(reader, ref obj);

            AnimatedGameObject a_gameObject = (AnimatedGameObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                a_gameObject.AnimationSet = reader.ReadString();
                // FaceRightOnStart is a per-instance value, so class data carries only the
                // animation set name.
                a_gameObject.FaceRightOnStart = reader.ReadBoolean();
            }
            else
            {
                a_gameObject.AnimationSet = reader.ReadString();

            }


        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            AnimatedGameObject a_gameObject = (AnimatedGameObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // A null AnimationSet is written as an empty string, so after a round trip it
                // reads back as an empty string rather than null.
                writer.Write(a_gameObject.AnimationSet == null ? "" : a_gameObject.AnimationSet);
                writer.Write(a_gameObject.FaceRightOnStart);
            }
            else
            {
                writer.Write(a_gameObject.AnimationSet == null ? "" : a_gameObject.AnimationSet);

            }

        }
        public override List<string> GetDendencies(object obj)
        {
            AnimatedGameObject a_gameObject = (AnimatedGameObject)obj;
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.AnimatedGameObjectReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\GameObject\AnimatedGameObjectSerializer.cs");

            // Null and empty names add nothing. For example, a set named "Hero.anim" adds
            // "Data\Hero.anim".
            if (a_gameObject.AnimationSet != null && a_gameObject.AnimationSet.Length > 0)
                dependencies.Add(@"Data\" + a_gameObject.AnimationSet);

            return dependencies;
        }
    }
}
