/*
 * Reads and writes animation data for 2D animated objects as one flat binary record. The stream
 * holds a count of animations, each with its cycle flag, name, frame count and frames. Then comes
 * a count of texture file names followed by the names, then a presence flag with an optional
 * shader palette string, and last the texture count. Read must take the fields in exactly the
 * order Write emits them, so any change to one side has to be made on the other too.
 */
using CalteRia.BinaryContent;
using System;
using System.IO;
using System.Collections.Generic;
using CalteRia;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;

namespace SyrirenSerializer
{
    public class AnimatedObject2dSerializer : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return ("CalteRia.Graphics.Animations.AnimatedObject2dData");
        }

        public override List<string> GetDendencies(object obj)
        {
            // Adds this class's type name and source path to whatever the base reports.
            List<string> dependencies = base.GetDendencies(obj);
            dependencies.Add("SyrirenSerializer.AnimatedObject2dSerializer");
            dependencies.Add(@"Engine\System\Serializer\AnimatedObject2dSerializer.cs");
            return (dependencies);
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target is replaced by a fresh instance, and because obj is passed by ref the
            // caller receives it.
            if (obj == null)
                obj = new AnimatedObject2dData();
            AnimatedObject2dData data = (AnimatedObject2dData)obj;

            // Animations are appended to the existing AnimationList rather than replacing it.
            int animationCount = reader.ReadInt32();
            for (int i = 0; i < animationCount; ++i)
            {
                AnimatedObject2dData.Animation newAnimation = new AnimatedObject2dData.Animation();
                newAnimation.cycleOnLastFrame = reader.ReadBoolean();
                newAnimation.name = reader.ReadString();
                int frameCount = reader.ReadInt32();

                newAnimation.frame = new List<AnimatedObject2dData.Frame>();

                // Each frame takes 12 Int32 values (48 bytes), five Single values (20 bytes) and
                // one byte, 69 bytes in all, in this order: attack box, vulnerability box, hook
                // point, position, rect, duration, texture id.
                for (int j = 0; j < frameCount; ++j)
                {
                    AnimatedObject2dData.Frame newFrame = new AnimatedObject2dData.Frame();
                    int x = reader.ReadInt32();
                    int y = reader.ReadInt32();
                    int w = reader.ReadInt32();
                    int h = reader.ReadInt32();
                    newFrame.AttackBox = new Rectangle(x, y, w, h);
                    x = reader.ReadInt32();
                    y = reader.ReadInt32();
                    w = reader.ReadInt32();
                    h = reader.ReadInt32();
                    newFrame.VulnerabilityBox = new Rectangle(x, y, w, h);
                    float hookX = reader.ReadSingle();
                    float hookY = reader.ReadSingle();
                    newFrame.HookPoint = new Vector2(hookX, hookY);
                    float posX = reader.ReadSingle();
                    float posY = reader.ReadSingle();
                    newFrame.pos = new Vector2(posX,posY);
                    x = reader.ReadInt32();
                    y = reader.ReadInt32();
                    w = reader.ReadInt32();
                    h = reader.ReadInt32();
                    newFrame.rect = new Rectangle(x, y, w, h);
                    newFrame.frameDuration = reader.ReadSingle();
                    newFrame.textureId = reader.ReadByte();

                    newAnimation.frame.Add(newFrame);
                }
                data.AnimationList.Add(newAnimation);
            }

            int textureCount = reader.ReadInt32();
            // Unlike the animation list, the texture name list is replaced, so any names already
            // present are dropped.
            data.TextureFilename = new List<string>();
            for (int i = 0; i < textureCount; ++i)
            {
                data.TextureFilename.Add(reader.ReadString());
            }

            // The palette string is only present when the flag is true; otherwise ShaderPalette
            // keeps the value it already had.
            bool hasPalette =reader.ReadBoolean();
            if(hasPalette)
                data.ShaderPalette = reader.ReadString();
            data.NbTextures = reader.ReadInt32();

        }


        public override void Write(BinaryWriter writer, object obj)
        {
            // The base writer's output comes first in the stream, ahead of the animation count.
            base.Write(writer, obj);
            AnimatedObject2dData data = (AnimatedObject2dData)obj;
            writer.Write(data.AnimationList.Count);
            for (int i = 0; i < data.AnimationList.Count; ++i)
            {
                writer.Write(data.AnimationList[i].cycleOnLastFrame);
                writer.Write(data.AnimationList[i].name);
                writer.Write(data.AnimationList[i].frame.Count);
                for (int j = 0; j < data.AnimationList[i].frame.Count; ++j)
                {
                    writer.Write(data.AnimationList[i].frame[j].AttackBox.X);
                    writer.Write(data.AnimationList[i].frame[j].AttackBox.Y);
                    writer.Write(data.AnimationList[i].frame[j].AttackBox.Width);
                    writer.Write(data.AnimationList[i].frame[j].AttackBox.Height);
                    writer.Write(data.AnimationList[i].frame[j].VulnerabilityBox.X);
                    writer.Write(data.AnimationList[i].frame[j].VulnerabilityBox.Y);
                    writer.Write(data.AnimationList[i].frame[j].VulnerabilityBox.Width);
                    writer.Write(data.AnimationList[i].frame[j].VulnerabilityBox.Height);
                    writer.Write(data.AnimationList[i].frame[j].HookPoint.X);
                    writer.Write(data.AnimationList[i].frame[j].HookPoint.Y);
                    writer.Write(data.AnimationList[i].frame[j].pos.X);
                    writer.Write(data.AnimationList[i].frame[j].pos.Y);
                    writer.Write(data.AnimationList[i].frame[j].rect.X);
                    writer.Write(data.AnimationList[i].frame[j].rect.Y);
                    writer.Write(data.AnimationList[i].frame[j].rect.Width);
                    writer.Write(data.AnimationList[i].frame[j].rect.Height);
                    writer.Write(data.AnimationList[i].frame[j].frameDuration);
                    // The reader takes this value back with ReadByte, so it must be written as a
                    // single byte for the following fields to line up.
                    writer.Write(data.AnimationList[i].frame[j].textureId);
                }
            }

            writer.Write(data.TextureFilename.Count);
            for(int i=0;i<data.TextureFilename.Count;++i)
                writer.Write(data.TextureFilename[i]);
            // A null palette is stored as a false flag with no string, since BinaryWriter cannot
            // write a null string.
            writer.Write(data.ShaderPalette != null);
            if(data.ShaderPalette != null)
                writer.Write(data.ShaderPalette);
            // Written last, after the palette section, to match the final ReadInt32 in Read.
            writer.Write(data.NbTextures);
            
        }
    }
}
