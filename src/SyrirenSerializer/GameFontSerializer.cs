/*
 * Reads and writes bitmap font metadata. The fields are the texture and outline texture file
 * names, the character spacing, the space size and the font size, then a counted list of glyph
 * records keyed by an integer. Each glyph record is ten Int32 values, 40 bytes: the key, the
 * offset, then the glyph zone and the outline zone, each as X, Y, Width, Height. Read and Write
 * must keep this field order the same.
 */
using CalteRia.BinaryContent;
using System;
using System.IO;
using System.Collections.Generic;
using CalteRia;
using CalteRia.Graphics.Font;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;

namespace SyrirenSerializer
{
    public class GameFontSerializer : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return ("CalteRia.Graphics.Font.GameFont");
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);
            dependencies.Add("SyrirenSerializer.GameFontSerializer");
            dependencies.Add(@"Engine\System\Serializer\GameFontSerializer.cs");
            return (dependencies);
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target is replaced by a new GameFont, which reaches the caller through the
            // ref parameter.
            if (obj == null)
                obj = new GameFont();
            GameFont data = (GameFont)obj;

            data.TextureFilename = reader.ReadString();
            data.OutlineTextureFilename = reader.ReadString();
            data.CharacterSpacing = reader.ReadInt32();
            data.SpaceSize = reader.ReadInt32();
            data.FontSize = reader.ReadInt32();

            int nbItems = reader.ReadInt32();
            for (int i = 0; i < nbItems; ++i)
            {
                int key = reader.ReadInt32();
                int offset = reader.ReadInt32();
                int x = reader.ReadInt32();
                int y = reader.ReadInt32();
                int w = reader.ReadInt32();
                int h = reader.ReadInt32();
                int ox = reader.ReadInt32();
                int oy = reader.ReadInt32();
                int ow = reader.ReadInt32();
                int oh = reader.ReadInt32();
                // The third rectangle is not stored in the stream and is always rebuilt as
                // Rectangle.Empty. The second value read is the one Write takes from OffsetY.
                FontGlyphInfo info = new FontGlyphInfo(new Rectangle(x, y, w, h), new Rectangle(ox, oy, ow, oh), Rectangle.Empty, offset);
                // Glyphs are added to whatever the font already holds rather than replacing it.
                data.Glyphs.Add(key, info);
            }
        }


        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);
            GameFont data = (GameFont)obj;
            // BinaryWriter cannot write null strings, so both file names must be set before
            // writing.
            writer.Write(data.TextureFilename);
            writer.Write(data.OutlineTextureFilename);
            writer.Write(data.CharacterSpacing);
            writer.Write(data.SpaceSize);
            writer.Write(data.FontSize);
            writer.Write(data.Glyphs.Count);
            foreach (KeyValuePair<int, FontGlyphInfo> it in data.Glyphs)
            {
                writer.Write(it.Key);
                writer.Write(it.Value.OffsetY);
                writer.Write(it.Value.Zone.X);
                writer.Write(it.Value.Zone.Y);
                writer.Write(it.Value.Zone.Width);
                writer.Write(it.Value.Zone.Height);
                writer.Write(it.Value.OutlineZone.X);
                writer.Write(it.Value.OutlineZone.Y);
                writer.Write(it.Value.OutlineZone.Width);
                writer.Write(it.Value.OutlineZone.Height);
            }

        }
    }
}
