/*
 * Reads and writes CalteRia.Effects.FX in binary, extending the GameObject2d layout. After the
 * base fields it stores the animation set name and then the DieOnFinish and Persistent flags. Both
 * settings of SyrirenObject.SerializingInstances use this same layout, so only the inherited part
 * differs between instance data and class data. GetDendencies adds this read-writer, its source
 * entry and the animation set file under Data.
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
    public class FXReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Effects.FX";
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new CalteRia.Effects.FX();
            base.Read(reader, ref obj);

            CalteRia.Effects.FX fx = (CalteRia.Effects.FX)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // A string followed by two booleans, in the order Write emits them; changing one
                // side without the other shifts every later read.
                fx.AnimationSet = reader.ReadString();
                fx.DieOnFinish = reader.ReadBoolean();
                fx.Persistent = reader.ReadBoolean();
            }
            else
            {
                fx.AnimationSet = reader.ReadString();
                fx.DieOnFinish = reader.ReadBoolean();
                fx.Persistent = reader.ReadBoolean();
            }
        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            CalteRia.Effects.FX fx = (CalteRia.Effects.FX)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // A null AnimationSet is stored as an empty string, so it reads back as an empty
                // string.
                writer.Write(fx.AnimationSet == null ? "" : fx.AnimationSet);
                writer.Write(fx.DieOnFinish);
                writer.Write(fx.Persistent);
            }
            else
            {
                writer.Write(fx.AnimationSet == null ? "" : fx.AnimationSet);
                writer.Write(fx.DieOnFinish);
                writer.Write(fx.Persistent);
            }
        }
        public override List<string> GetDendencies(object obj) 
        {
            CalteRia.Effects.FX fx = (CalteRia.Effects.FX)obj;
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.FXReadWriter");
            dependencies.Add(@"Engine\SyrirenSerializer\Syriren\Engine\Effects\FXSerializer.cs");

            // Only a non-empty name adds a dependency, formed from Data\ followed by the name.
            if (fx.AnimationSet != null && fx.AnimationSet.Length > 0)
                dependencies.Add(@"Data\" + fx.AnimationSet);

            return dependencies;
        }
    }
}
